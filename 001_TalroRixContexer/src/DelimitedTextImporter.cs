/*
 * Imports and exports delimited text such as CSV for a context (schema), using a TextFieldParser
 * over an in-memory copy of the file's bytes. ImportFile reads the bytes and picks an encoding. It
 * then turns the first record into string properties, closes the stream and rebuilds the context
 * class. HasMoreRecords is the only place a record is parsed: it fills parsedFields, which
 * ReadHeaderProperties, ReadRecordValues and ReadExtendedData then read, so it must be called
 * before each of them. On output, every cell goes through AddDelimiterIfNeeded and optional quote
 * escaping.
 */
using System;
using Microsoft.VisualBasic.FileIO;	//using VisualBasic
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.ComponentModel;

namespace TalroRix.Contexer
{
	/// <summary>
	/// CSVフォーマッタの機能を提供します。
	/// </summary>
	internal abstract class DelimitedTextImporter : ContextFileHandler
	{
		/// <summary>
		/// Created by InitializeReader; the record methods assume it has already been set.
		/// </summary>
		private TextFieldParser parser;
		/// <summary>
		/// Fields of the record most recently read by HasMoreRecords, shared by every method that
		/// reads values.
		/// </summary>
		private string[] parsedFields;

		/// <summary>
		/// 項目区切り文字を取得します。
		/// </summary>
		/// <value>項目区切り文字(固定長の場合は不定)</value>
		internal abstract string Delimiter { get; }

		/// <summary>
		/// 値に区切り文字が存在する場合、文中の"\n"または','に対しエスケープを行うかのフラグを取得します。
		/// エスケープ方法については、派生クラスにて実装して下さい。
		/// <para>例：Excel CSVはエスケープしません。</para>
		/// <para>例：一般的なCSVはエスケープします。</para>
		/// </summary>
		internal abstract bool QuoteFields { get; }

		#region 初期化

		/// <param name="manager">このフォーマッタを所有する接続マネージャ。</param>
		internal DelimitedTextImporter(DataManager manager)
		: base(manager)
		{
		}

		/// <summary>
		/// 指定したバイナリおよびエンコードを持つ部分文字列から標準エンコーディングとする文字列への
		/// 変換を行います。
		/// CSV は Microsoft.VisualBasic.FileIO.TextFieldParser を初期化します。
		/// </summary>
		/// <param name="bytes">変換するバイト配列。</param>
		/// <param name="encoding">変換に使用するエンコード形式。</param>
		protected override void InitializeReader( byte[] bytes, Encoding encoding )
		{
			// Kept in the inherited contentStream field, and the parser reads it from the start of
			// the byte array.
			contentStream	= new MemoryStream( bytes );
			parser		= new TextFieldParser( contentStream, encoding );
			parser.TextFieldType = FieldType.Delimited;
			parser.SetDelimiters( new string[] { Delimiter } );
		}
		#endregion

		#region コンテキスト(スキーマ)定義部

		/// <summary>
		/// このインスタンスが保持するCSVファイルを解析しコンテキスト(スキーマ)定義を作成します。
		/// </summary>
		/// <param name="filepath">データを編集するCSVファイルへのパス(絶対または相対)。</param>
		/// <param name="conn">コンテキスト(スキーマ)と、データとの接続情報を保持する情報</param>
		/// <param name="ifUseTitle">ヘッダの文字列を項目名に利用するか</param>
		internal void ImportFile( string filepath, 
								  Context.ConnectionClass conn,
								  bool ifUseTitle )
		{
			byte[]	bytes;
			try {
				// Both catch branches rethrow a plain Exception whose message holds the path and
				// the cause, and the original exception is not attached.
				bytes = ReadAllBytesFromSource(filepath);
			} catch (IOException ex) {
				throw new Exception( "ファイルが開けません。ファイル名:" + filepath + "\t原因:" + ex.Message );
			} catch (Exception ex) {
				throw new Exception( "ファイルが開けません。ファイル名:" + filepath + "\t原因:" + ex.Message );
			}

			//エンコード未指定なら自動判定し、判定できない場合はこのフォーマッタが持つエンコードを使用する
			Encoding encode = conn.TextEncoding;
			// Order: the connection's encoding, then detection from the bytes, then
			// ShiftJisEncoding if detection throws.
			if ( encode == null ) {
				//Note06060044 企画書対応 自動文字コード判定追加
				try {
					encode = FileUtils.DetectEncoding( bytes );
				} catch ( System.Exception ) {
					encode = ShiftJisEncoding;
				}
			}

			//レイアウトフィールド情報初期化
			InitializeReader( bytes, encode );

			Context	context = conn.Context;

			//ヘッダ読み取り
			if ( HasMoreRecords() ) {
				for ( int c = parsedFields.Length, i = 0 ; i < c ; ++i ) {
					string name = null;
					string displayName = null;
					// Example: with titles in use, " Name " becomes "Name", while a blank third
					// title falls through to "項目_3".
					if ( ifUseTitle ) {
						string title = parsedFields[i].Trim();
						if ( title.Length > 0 ) {
							name	= title;
							displayName	= title;
						}
					}
					if ( name == null ) {
						name = "項目_" + ( i + 1 );
						displayName = name;
					}
					// Duplicate titles get distinct ids here, but DisplayName keeps the plain
					// title.
					name = context.GetUniquePropertyId( name );
					// Every imported column is typed as String, whatever its content.
					Context.Property prop = context.AddProperty( name, Model.DataTypes.String );
					if ( displayName != null ) {
						prop.DisplayName = displayName;
					}
				}
			}

			// The parser is done before SyncAttributes and MakeContextClass run on the new
			// properties.
			CloseStream();

			context.SyncAttributes();
			context.MakeContextClass();
		}
		#endregion

		#region データ編集部

		/// <summary>
		/// フォーマットによる内容の解析を行い、
		/// フィールドの終わりであることを示す区切り文字に到達した場合すぐに戻ります。
		/// 表示上改行されていても内包されている場合は、その改行文字は見過ごされます。
		/// </summary>
		/// <returns>ロード可能な有効データがある場合は true。ファイルの終わりに達している場合は false。</returns>
		protected override bool HasMoreRecords()
		{
			// EndOfData is checked first so ReadFields is not called past the last record.
			if ( parser.EndOfData )
				return false;

			//解析はここだけにして
			parsedFields = parser.ReadFields();

			return (parsedFields != null);
		}

		/// <summary>
		/// 行に含まれるフィールドをコンテキスト プロパティの配列として取得します。
		/// </summary>
		/// <returns>行に含まれるプロパティの配列。</returns>
		protected override List<Context.Property> ReadHeaderProperties( Context context )
		{
			List<Context.Property>	result = new List<Context.Property>();
			// The result has one entry per header field in column order, and an entry may be null
			// when no property matches.
			for ( int c = parsedFields.Length, i = 0 ; i < c ; ++i ) {
				Context.Property	prop = null;
				string		fieldAlias	= parsedFields[i].Trim();
				if (fieldAlias.Length > 0 ) {
					int num;
					// Depending on SplitTrailingNumber, the alias is either prefixed with "項目" and
					// looked up as an id, or looked up as a display name.
					if (StringUtils.SplitTrailingNumber(fieldAlias, out num) == null) {
						fieldAlias = "項目" + fieldAlias;
						prop = context.GetProperty( fieldAlias );
					} else {
						prop = context.GetPropertyFromDisplayName( fieldAlias );
					}
				}
				// Blank or unmatched headers fall back to the positional id, the same "項目_" + (i +
				// 1) scheme ImportFile uses for untitled columns.
				if ( prop == null ) {
					fieldAlias	= "項目_" + ( i + 1 );
					prop = context.GetProperty( fieldAlias );
				}
				result.Add( prop );
			}
			return result;
		}

		/// <summary>
		/// 項目の値のロードを行います。
		/// </summary>
		protected override void ReadRecordValues( Context context, Dictionary<Context.Property,string> totalValues, List<Context.Property> properties )
		{
			//コネクションクラスの権限でチェックする
			Context.ConnectionClass conn = context.Connection;

			// index is one past the current column, so column index - 1 is read.
			int	index = 0;
			foreach ( Context.Property	prop in properties ) {
				// A null header entry still uses up one column.
				if ( prop == null ) {
					index++;
					continue;
				}
				Context.Mapping mapping = prop.Mapping;
				index++;
				// An extended property uses Extended columns in all. Example: [A, B with Extended
				// 3, C] maps A to column 0, skips columns 1 to 3 for B, and maps C to column 4.
				if ( mapping.Extended != 0 ) {
					index += mapping.Extended - 1;
				}
				else {
					// A record shorter than the header stops loading, and later properties get no
					// value.
					if ( parsedFields.Length <= index - 1 ) {
						break;
					}
					//プロパティ権限（通常）がない場合はセットしない
					if ( conn.IsReadPermitted( prop ) ) {
						string field = parsedFields[index - 1].Trim();
						totalValues[prop] = field;
					}
				}
			}
		}
		protected override void ReadExtendedData( Context context, ContextData cd )
		{
			// Extended rows are tied to the parent's key value, so nothing is loaded without a
			// record or a key.
			if ( cd == null )
				return;
			object	baseKeyValue = cd.GetKeyValue();
			if ( baseKeyValue == null )
				return;

			//コネクションクラスの権限でチェックする
			Context.ConnectionClass conn = context.Connection;

			int	length	= 0;

			int	index	= 0;
			// This walks context.PropertyList, not the header properties, with index as a
			// zero-based column.
			foreach ( Context.Property prop in context.PropertyList ) {
				if ( parsedFields.Length <= index ) {
					break;	//CSVデータ数が足りない時はデータ読み取りを停止する事
				}
				//プロパティ権限（通常）がない場合はロードしない
				if ( conn.IsReadPermitted( prop ) ) {
					Context.Mapping mapping = prop.EnsureMapping();
					// Plain columns were already loaded by ReadRecordValues and are only stepped
					// over here.
					if ( mapping.Extended == 0 ) {
						index++;
						continue;
					}
					else {
						length = mapping.Extended ;
						Context extCont = mapping.ExtendContentContext ;
						// Each repetition j maps to axis id j + 1, so Extended 3 reads three
						// columns as axis ids 1, 2 and 3.
						for ( int j = 0 ; j != length ; ++j ) {
							if ( parsedFields.Length <= index ) {
								break;	//CSVデータ数が足りない時はデータ読み取りを停止する事
							}

							if ( extCont != null ) {
								Context axCont = extCont.ExtendInfo.AxisContext;

								if ( axCont != null ) {
									int extVal = j + 1;
									// The axis context gets a row for this id if it lacks one.
									if ( axCont[extVal] == null ) {
										axCont.AddDataWithId( extVal, false );
									}
								}
							}

							if ( mapping.ExtendContext != null ) {
								string	field = parsedFields[index].Trim();
								index++;
								// Each column becomes a new row in the extension context, holding
								// the parent key, the axis id and the cell text.
								ContextData ecd = mapping.ExtendContext.AddRecord();
								if ( mapping.ExtendContentContext != null ) {
									Context.ExtendClass extCont2 = mapping.ExtendContentContext.ExtendInfo;
									if ( extCont2.BaseKey != null ) {
										ecd[extCont2.BaseKey] = baseKeyValue;
									}
									if ( extCont2.AxisKey != null ) {
										ecd[extCont2.AxisKey] = j + 1;
									}
									if ( extCont2.FirstVisibleColumn != null ) {
										SetPropertyFromText( ecd, extCont2.FirstVisibleColumn, field, index );
									}
								}
							}
						}
					}
				} else {
					// Columns of a property without permission are skipped by its full width, 1 or
					// Extended.
					int extended = prop.EnsureMapping().Extended;
					index += ( extended == 0 ) ? 1 : extended;
				}
			}
		}
		#endregion

		#region ファイル出力部

		/// <summary>
		/// 項目名を出力します。
		/// 行頭以外の場合、項目間の区切り文字を出力します。
		/// </summary>
		/// <param name="delimiter">行頭以外の場合の項目間の区切り文字</param>
		/// <param name="prop">出力する項目のプロパティ</param>
		/// <param name="ifAlreadyEscapped">既にエスケープ済みか</param>
		protected override void WriteHeaderCell( StreamWriter writer, ref string delimiter, Context.Property prop, string val, bool ifAlreadyEscapped )
		{
			// Writes the separator before the cell; see AddDelimiterIfNeeded for the row-start
			// rule.
			AddDelimiterIfNeeded( writer, ref delimiter );

			bool ifAlreadyEscapped2 = ifAlreadyEscapped;
			// Doubles each '"' and marks the cell for quoting if it contains '"', '\n' or ','.
			// Example: a"b is written as "a""b". The characters checked are fixed and do not
			// depend on Delimiter.
			if ( !ifAlreadyEscapped2 && QuoteFields ) {
				int length = val.Length;
                //NOTE09041401 企画書対応 ,を含んでいるとタイトルがダメ
                System.Text.StringBuilder builder = new System.Text.StringBuilder(length);
				for ( int i = 0 ; i < length ; ++i ) {
					builder.Append(val[i]);
					switch ( val[i] ) {
						case '"':
							builder.Append('"');
							ifAlreadyEscapped2 = true;
							break;
						case '\n':
						case ',':
							ifAlreadyEscapped2 = true;
							break;
						default:
							break;
					}
				}
				val = builder.ToString();
			}
			// Text that is already escaped is only wrapped in quotes, with no doubling.
			if ( ifAlreadyEscapped2 ) {
				writer.Write( '"' );
			}
			writer.Write( val );
			if ( ifAlreadyEscapped2 ) {
				writer.Write( '"' );
			}
		}

		protected override void WriteDataCell(StreamWriter writer, Context.Property prop, ContextData cd, ref string delimiter, bool ifAlreadyEscapped )
		{
			AddDelimiterIfNeeded( writer, ref delimiter );

			string	val = FormatValue( prop, cd[prop] );

			//Note09042002 企画書対応 バイナリのCSV出力不具合
			bool	ifAlreadyEscapped2 = ifAlreadyEscapped;
			// Non-simple values with a positive Length are cut to the longest prefix of Length
			// chars or fewer whose Shift_JIS byte count fits Length. The search starts at Length /
			// 2. Example: Length 10 and eight double-byte chars gives 5 chars (10 bytes), since 6
			// chars need 12 bytes. A value shorter than the start of the search is left unchanged.
			if ( !Model.IsSimpleType( prop.DataType ) ) {
                int length = prop.Length;
				if ( length > 0 ) {
					//Data is divided for 2 bites char.
					int half = length / 2;
					int charactors = val.Length;
					//最大と最小を考慮して値検索を事前に終えておく
					string	tmpVal = val;
					for ( int charectors = half ; charectors <= length && charectors <= charactors ; ++charectors )
					{
						string	tmpVal2 = val.Substring(0,charectors);
						if(ShiftJisEncoding.GetByteCount(tmpVal2) > length)	break;
						tmpVal = tmpVal2;
					}
					val = tmpVal;
				}
			}

            //Note09041403 企画書対応 形式設定前に同設定をすると、不具合がでてしまう
            if ( !Model.IsSimpleType(prop.DataType) 
                 || !String.IsNullOrEmpty(prop.Format) ) {
                if ( !ifAlreadyEscapped2 && QuoteFields ) {
                    int length = val.Length;
                    StringBuilder builder = new StringBuilder(length);
                    for ( int i = 0 ; i < length ; ++i ) {
                        builder.Append(val[i]);
                        switch ( val[i] ) {
                            case '"':
                                builder.Append('"');
                                ifAlreadyEscapped2 = true;
                                break;
                            case '\n':
                            case ',':
                                ifAlreadyEscapped2 = true;
                                break;
                            default:
                                break;
                        }
                    }
                    val = builder.ToString();
                }
            }

			if ( ifAlreadyEscapped2 ) {
				writer.Write( '"' );
			}
			writer.Write( val );
			if ( ifAlreadyEscapped2 ) {
				writer.Write( '"' );
			}
		}
		private void AddDelimiterIfNeeded( StreamWriter writer, ref string delimiter )
		{
			// The caller passes an empty delimiter at the start of each row. The first cell then
			// writes nothing and the variable is set to Delimiter, so each later cell in that row
			// is preceded by it.
			if ( delimiter.Length > 0 ) {
				writer.Write( delimiter );
			} else {
				//２つめ以降の項目を指定しているか、行頭出力完了しているので、区切り文字を設定する。
				delimiter = Delimiter;
			}
		}
		#endregion
	}
}
