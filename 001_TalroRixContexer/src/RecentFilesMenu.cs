/*
 * Keeps the ribbon's recent-files list in step with a stored string list. AddRecent puts a path
 * first, drops an older copy of it, saves the settings and rebuilds the ribbon items; LoadRecents
 * rebuilds them from the saved settings. Storage keeps the new path plus up to 15 earlier entries,
 * and up to 10 are shown. Choosing an item raises RecentSelected with the full path held in the
 * item's LabelDescription.
 */
using System;
using System.Collections.Generic;
using RibbonLib.Controls.Events;
using System.IO;
using RibbonLib.Controls;
using RibbonLib;

namespace TalroRix.Contexer
{
    /// <summary>
    /// 最近使ったファイルを管理するクラス
    /// </summary>
    partial class RecentFilesMenu
    {
        #region 定数
        /// <summary>
        /// 最近使用したファイル要素
        /// </summary>
        const string RecentsKey = "Recents";

        /// <summary>
        /// 表示上限
        /// </summary>
        const int MaxRecentCount = 10;

        /// <summary>
        /// 記録上限
        /// </summary>
        const int MaxStoredCount = 15;
        #endregion

        #region 変数
        /// <summary>
        /// リボンとの連携
        /// </summary>
        RibbonLib.Controls.RibbonRecentItems recentItems;

        /// <summary>
        /// 最近使ったファイルのリスト
        /// </summary>
        List<RibbonLib.RecentItemsPropertySet> recentList;
        #endregion

        #region イベント
        /// <summary>
        /// ファイルが選択されたイベント
        /// </summary>
        public event EventHandler<ValueEventArgs<string>> RecentSelected;
        #endregion

        #region 初期化
        /// <summary>
        /// 指定したリボン要素を使用して、インスタンスを初期化します
        /// </summary>
        /// <param name="recent"></param>
        internal RecentFilesMenu(RibbonLib.Controls.RibbonRecentItems recent)
        {
            recent.ExecuteEvent += new EventHandler<ExecuteEventArgs>(OnRecentItemExecute);
            this.recentItems = recent;
            this.recentList = new List<RibbonLib.RecentItemsPropertySet>();
            // The list is handed to the ribbon once; later updates clear and refill this same
            // instance rather than replacing it.
            recent.RecentItems = recentList;
        }
        #endregion

        #region ファイルを記録するメソッド
        /// <summary>
        /// 指定した名前を最近使ったファイルリストに格納します
        /// </summary>
        /// <param name="path"></param>
        internal void AddRecent(string path)
        {
            // 現在の記録を取得します
            string[] orig = SettingManager.GetStringList(RecentsKey);
            if (orig == null)
            {
                orig = new string[0];
            }

            // リストに追加して記録上限まで切り詰めます
            List<string> recents = new List<string>();
            recents.Add(path);

            // count includes a dropped duplicate, so the stored list holds the new path plus at
            // most 15 earlier ones; for example, 15 saved entries plus a new path store 16.
            int count = 0;
            foreach (string item in orig)
            {
                if (count == MaxStoredCount)
                {
                    break;
                }
                count++;

                // The comparison is exact and case-sensitive, so the same path written with
                // different case is kept twice.
                if (item != path)
                {
                    recents.Add(item);
                }
            }
            orig = recents.ToArray();

            // 設定を保存します
            SettingManager.SetStringList(RecentsKey, orig);
            // Settings are saved on every add, so the list survives even without a normal
            // shutdown.
            SettingManager.Save();

            // リボン上に表示する情報を更新します
            UpdateRecentItems(orig);
        }

        /// <summary>
        /// 現在の最近使ったファイルを読み込みます
        /// </summary>
        internal void LoadRecents()
        {
            string[] sRecents = SettingManager.GetStringList(RecentsKey);
            // With nothing stored, the ribbon list is left as it is.
            if (sRecents != null)
            {
                UpdateRecentItems(sRecents);
            }
        }

        /// <summary>
        /// 最近使ったファイルの内容を更新する
        /// </summary>
        /// <param name="recents"></param>
        private void UpdateRecentItems(string[] recents)
        {
            recentList.Clear();

            int count = 0;
            foreach (string item in recents)
            {
                // At most 10 items are shown, with the file name as the label and the full path as
                // the description, which the selection handler reads back.
                if (count == MaxRecentCount)
                {
                    break;
                }
                count++;

                RecentItemsPropertySet recent = new RecentItemsPropertySet();
                recent.Label = Path.GetFileName(item);
                recent.LabelDescription = item;
                recent.Pinned = false;

                recentList.Add(recent);
            }
        }

        /// <summary>
        /// 指定したファイルを最近使ったファイルリストに格納します
        /// </summary>
        /// <param name="cp"></param>
        internal void AddRecent(AppRuntime cp)
        {
            // Only TextSource and ContextLinkFile runtimes are recorded, each by its DisplayName;
            // any other type is ignored.
            object be = cp;
            if (be is TextSource)
            {
                AddRecent((be as TextSource).DisplayName);
            }
            else if (be is ContextLinkFile)
            {
                AddRecent((be as ContextLinkFile).DisplayName);
            }
        }
        #endregion

        #region イベントハンドラ
        /// <summary>
        /// リボンの最近使ったファイルから項目が選ばれたとき、そのフルパスで RecentSelected を発生させます
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRecentItemExecute(object sender, ExecuteEventArgs e)
        {
            RecentItemsPropertySet recent = e.CommandExecutionProperties as RecentItemsPropertySet;
            // Items that are not recent-item property sets, or that have no path, raise no event.
            if (recent == null || string.IsNullOrEmpty(recent.LabelDescription))
            {
                return;
            }
            RecentSelected?.Invoke(this, new ValueEventArgs<string>(recent.LabelDescription));
        }
        #endregion

        /// <summary>
        /// 値を保持するイベント引数
        /// </summary>
        internal class ValueEventArgs<T0> : EventArgs
        {
            private T0 value;

            internal ValueEventArgs(T0 obj)
            {
                value = obj;
            }

            public T0 Value
            {
                get
                {
                    return value;
                }
                set
                {
                    this.value = value;
                }
            }
        }
    }
}
