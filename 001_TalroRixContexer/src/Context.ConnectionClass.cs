/*
 * Keeps the link between a context and its data source, for example a relational database, CSV,
 * text, XML or TSV file. ResolveProperties rebinds the stored key list and base property to the
 * context's current Property objects by Id. RemoveStaleItems prunes the dataFlags dictionary of
 * records that no longer need tracking. ResetState clears the error state. WriteCommand and
 * ReadCommand wrap one persistence call each: the write always releases its write depth, and a
 * successful read prepares the entity's data. Both command objects need their connection field set
 * before Execute is called.
 */
using System;
using System.Collections.Generic;

namespace TalroRix.Contexer
{
    /// <summary>
    /// Context クラスのリレーションに関するプロパティを管理します。
    /// </summary>
    public partial class Context
    {
        /// <summary>
        /// コンテクストと Excel DataSource としるブックとのリンクに関する情報を保持します。
        /// </summary>
        public partial class ConnectionClass
        {
            /// <summary>
            /// キー項目と基準項目を現在のプロパティで再設定します。
            /// </summary>
            internal void ResolveProperties()
            {
                // Without a key property definition there is nothing to rebind, and the base
                // property is still handled below.
                if (keyProperty != null)
                {
                    List<Property> vec = keyProperty.Properties;
                    List<Property> resolvedKeys = new();
                    // Text-file input types ignore the stored key list and use the context's
                    // single key property instead.
                    if (IsTextFileType(PersistenceInputType))
                    {
                        resolvedKeys.Add(context.GetKeyProperty());
                    }
                    else
                    {
                        // Each stored key is looked up again by Id. Ids the context no longer
                        // knows are dropped, so two stored keys with one missing yield a list of
                        // one.
                        for (int i = 0; i < vec.Count; i++)
                        {
                            Property? p = context.GetProperty(vec[i].Id);
                            if (p != null)
                            {
                                resolvedKeys.Add(p);
                            }
                        }
                    }
                    // When nothing resolves, the old list is kept as it is instead of being
                    // emptied.
                    if (resolvedKeys.Count > 0)
                    {
                        // The list is changed in place rather than replaced, so any code holding a
                        // reference to keyProperty.Properties sees the rebound entries.
                        vec.Clear();
                        vec.AddRange(resolvedKeys);
                    }
                }

                if (baseProperty != null)
                {
                    // GetProperty returns a nullable value, so baseProperty becomes null when its
                    // Id is no longer in the context.
                    baseProperty = context.GetProperty(baseProperty.Id);
                }
            }

            /// <summary>
            /// 入出力時にエラーが出た場合は ResetErrorします
            /// </summary>
            internal void ResetState()
            {
                // The data source is reset only when it is available, but the connection's own
                // error flag is cleared either way.
                if (IsSourceAvailable)
                {
                    dataSource.ResetError();
                }
                // エラー状態を解除します。
                hasError = false;
            }

            internal string GetKeyText(ContextData data)
            {
                // A null record yields an empty string rather than throwing.
                if (data == null)
                {
                    return "";
                }
                object? key = GetPrimaryValue(data);
                // The primary value takes precedence. The element's key value is used only when
                // GetPrimaryValue returns null.
                key ??= data.Element.GetKeyValue();
                return Model.CastString(key);
            }


            /// <summary>
            /// 不要になったデータの Dictionary を整理する
            /// </summary>
            internal void RemoveStaleItems()
            {
                // Stale entries are collected first and removed after the loop, because removing
                // from a Dictionary while enumerating it throws InvalidOperationException.
                List<ContextData> del = new();
                foreach (KeyValuePair<ContextData, ContextDataFlags> kp in dataFlags)
                {
                    ContextData data = kp.Key;
                    if (data.IsDeleted)
                    {
                        // A deleted record is dropped unless deletedItems still lists it. A listed
                        // one falls through to the Updated check below.
                        if (!deletedItems.Contains(data))
                        {
                            del.Add(data);
                            continue;
                        }
                    }
                    // An Updated entry is dropped once the record reports no pending changes.
                    // Entries with any other flag value stay.
                    if (kp.Value == ContextDataFlags.Updated)
                    {
                        if (!data.HasPendingChanges())
                        {
                            del.Add(data);
                        }
                    }
                }
                if (del.Count > 0)
                {
                    foreach (ContextData d in del)
                    {
                        _ = dataFlags.Remove(d);
                    }
                }
            }



            /// <summary>
            /// ファイルのデーター位置の指定方法の定義
            /// </summary>
            internal enum FolderTypeType
            {
                /// <summary>
                /// dods.ini に設定したデーターフォルダー
                /// </summary>
                DataFolder,
                /// <summary>
                /// 絶対パス
                /// </summary>
                Absolute,
                /// <summary>
                /// 共通パス。絶対パスからクライアントサーバ間で共通の場所
                /// </summary>
                CommonPath,
                /// <summary>
                /// プログラムが立ち上がっているフォルダ
                /// </summary>
                AppDir,
                /// <summary>
                /// 指定したファイルそのもの(Absolute の別名)
                /// </summary>
                Specific = Absolute
            }

            /// <summary>
            /// 接続先の種類
            /// </summary>
            public enum InputType
            {
                /// <summary>
                /// リレーショナルデータベース経由
                /// </summary>
                RDB,

                /// <summary>
                /// CSV ファイル経由
                /// </summary>
                CSV,

                /// <summary>
                /// テキストファイル経由
                /// </summary>
                TEXT,

                /// <summary>
                /// タブ（０ａｗｋｖｓソフトの入出力形式）
                /// </summary>
                Awkvs,

                /// <summary>
                /// XML ファイル経由
                /// </summary>
                XML,

                /// <summary>
                /// タブ（まんま）
                /// </summary>
                TSV,

                /// <summary>
                /// ０ａｗｋｖｓから呼ばれたとき
                /// </summary>
                Addin,
            }

            /// <summary>
            /// 接続先への書き込みを実行します。
            /// </summary>
            internal sealed class WriteCommand
            {
                /// <summary>
                /// success stays at its previous value, false for a new instance, if Write throws
                /// before assigning it.
                /// </summary>
                public bool success;
                public ConnectionClass connection;

                internal void Execute()
                {
                    try
                    {
                        // The persistence object behind the connection decides how the connection
                        // is written, and its boolean result is stored in success.
                        success = connection.persistence.Write(connection);
                    }
                    finally
                    {
                        // Runs even when Write throws, so the write depth lowered here is always
                        // released after each Execute.
                        connection.ChangeWriteDepth(false);
                    }
                }
            }
            internal sealed class ReadCommand
            {
                public ConnectionClass connection;
                public bool result;

                internal void Execute()
                {
                    // The read tick is marked before reading, so it is recorded even when the read
                    // fails or throws.
                    connection.MarkReadTick();
                    result = connection.persistence.Read(connection);
                    // The follow-up steps run only after a successful read. On failure result is
                    // false and the entity is left untouched.
                    if (result)
                    {
                        Entity e = connection.context.EntityClass;
                        // The latest auto number is fetched only when key synchronisation is
                        // enabled, and before PrepareData runs.
                        if (connection.EnableSyncKey)
                        {
                            connection.persistence.ReadLatestAutoNumber(connection, e);
                        }
                        // 取得直後にエンティティを実体化しておく
                        e.PrepareData();
                    }
                    // 読込・書込いずれかのタイミングにGC.Collectする。
                    GC.Collect();
                }
            }
        }
    }
}
