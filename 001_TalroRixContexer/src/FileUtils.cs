/*
 * Provides static helpers for path strings, file listing and guessing the text encoding of a byte
 * array. GetFileList splits a path into a folder and semicolon-separated patterns and passes them
 * to a private overload that enumerates and filters the files. DetectEncoding runs the Is* byte
 * checks in a fixed order, and the first one that matches wins. GetAbsolutePath builds a path to a
 * file relative to a base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	// ファイルパス関連の便利なルーチン集
	public class FileUtils
	{
		// パスに￥を付加する
		public static string YenSuffix(string path) {
			// Either separator counts as a suffix, so a path already ending in '/' gets nothing
			// appended.
			if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()) && !path.EndsWith(Path.AltDirectorySeparatorChar.ToString())) {
				path += Path.DirectorySeparatorChar.ToString();
			}
			return path;
		}

		// パス名から拡張子のみ取り出す。
		public static string OnlyExtension(string path) {
			// The search covers the whole string. For example, "x.tar.gz" gives "gz" without the
			// dot, and a string with no dot gives an empty string.
			int last = path.LastIndexOf(".");
			if (last != -1) {
				return path.Substring(last + 1);
			} else {
				return "";
			}
		}

		// パス名からパスのみのこす
		public static string OnlyDirectory(string path) {
			int last = LastYen(path);
			if (last == -1) { return ""; }
			// Keeps the trailing separator, so "c:\a\b.txt" gives "c:\a\".
			return path.Substring(0, last + 1);
		}

		// 最後の\文字の位置を検索する。
		private static int LastYen(string path) {
			int ret = path.LastIndexOf(Path.DirectorySeparatorChar);
			int ret2 = path.LastIndexOf(Path.AltDirectorySeparatorChar);
			// Takes whichever separator occurs later; the result is -1 only when neither occurs.
			if (ret < ret2) ret = ret2;
			return ret;
		}

		// パス＋部分一致＋拡張子で指定される複数のファイル情報。拡張子が*の場合は全ての拡張子
		// 拡張子はピリオド付き。 ex.".cs"
		public static string[] GetFileList(string path, FileFolderListResult style) {
			if (path.Length == 0) return new string[0];
			string lastPart = Path.GetFileName(path);

			string folder;
			string[] pattens;
			// Only the last segment decides the mode: with '*' or '?' it is a pattern list in its
			// folder, otherwise the whole path is a folder listed with "*.*".
			if (IsIncludeWildcard(lastPart))  // ワイルドカード?
			{
				folder = OnlyDirectory(path);
				string part = Path.GetFileName(path);
				if (part.Length == 0) {
					pattens = new string[] { "*.*" };   // 全ファイル
				} else {
					// Allows several patterns at once, e.g. "*.cs;*.resx", all searched in the
					// same folder.
					pattens = part.Split(';'); // ファイル指定に対応する
				}
			} else {
				folder = path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : (path + Path.DirectorySeparatorChar);
				pattens = new string[] { "*.*" };
			}

			List<string> ret = new List<string>();
			// The prefix is null here, so names are added bare.
			GetFileList(ret, folder, pattens, style, null);

			return ret.ToArray();
		}

		// 文字列がワイルドカードを含む場合に true
		private static bool IsIncludeWildcard(string path) {
			for (int i = 0; i < path.Length; ++i) {
				if ("*?".IndexOf(path[i]) != -1) return true;
			}
			return false;
		}

		// 単一指定法
		private static void GetFileList(List<string> list, string folder, string[] pattens, FileFolderListResult style, string prefix) {
			if (prefix == null) prefix = String.Empty;
			// An empty folder, as OnlyDirectory returns for a bare pattern, means the current
			// directory.
			if (folder.Length == 0) folder = YenSuffix(Directory.GetCurrentDirectory());
			try {
				DirectoryInfo info = new DirectoryInfo(folder);
				bool isName = style == FileFolderListResult.NameOnly;
				for (int i = 0; i < pattens.Length; ++i) {
					string ext = OnlyExtension(pattens[i]);
					int extLen;
					// A filter is set only when the pattern has a dot and its extension has no
					// wildcard; the filter keeps files whose extension has exactly that length.
					if (ext.IndexOfAny(new char[] { '*', '?' }) == -1 && pattens[i].IndexOf('.') != -1)  // *,?を含まない
						extLen = ext.Length;
					else
						extLen = -1;
					// With a three-character extension pattern, GetFiles can also return longer
					// extensions. For example, "*.htm" gives extLen 3, so "a.html" (length 4) is
					// dropped by the check below.
					FileInfo[] subs = info.GetFiles(pattens[i]);
					// Grows capacity once per pattern so the adds below do not reallocate
					// repeatedly.
					list.Capacity += subs.Length;
					for (int j = 0; j < subs.Length; ++j) {
						FileInfo item = subs[j];
						// 拡張子があっていれば
						if (extLen == -1 || (item.Extension.Length - 1 == extLen)) {
							if (isName) {
								list.Add(prefix + item.Name);
							} else {
								list.Add(prefix + item.FullName);
							}
						}
					}
				}
			} catch {
			}
		}

		internal static bool IsHttpUrl(string file) {
			// Null returns false instead of throwing, and the scheme match ignores case.
			return file != null && (file.StartsWith("http:", StringComparison.CurrentCultureIgnoreCase) || file.StartsWith("https:", StringComparison.CurrentCultureIgnoreCase));
		}

		internal static bool EndsWithIgnoreCase(string str, string trial) {
			return str.EndsWith(trial, StringComparison.CurrentCultureIgnoreCase);
		}

		// 文字コード自動認識
		public static Encoding DetectEncoding(byte[] bytes) {
			// JIS is tested first because its data is 7-bit and would otherwise pass IsASCII.
			// Empty input fails IsJIS and passes IsASCII, so it gets the Shift-JIS encoding.
			if (IsJIS(bytes)) {
				return Encoding.GetEncoding(50220);
			} else if (IsASCII(bytes)) {
				return GetShiftJISEncoding();
			} else if (IsEUC(bytes)) {
				return Encoding.GetEncoding(51932);
			} else {
				bool bom;
				if (IsUTF8(bytes, out bom)) {
					// Without a BOM, an encoding that writes no preamble is returned, so saving
					// the text back does not add one.
					if (!bom) return new UTF8Encoding(false);
					return Encoding.UTF8;
				} else if (IsSJIS(bytes)) {
					return GetShiftJISEncoding();
				} else {
					// Reached only when no check accepts the bytes.
					return Encoding.Default;
				}
			}
		}

		private static bool IsJIS(byte[] bytes) {
			int len = bytes.Length;
			byte b1, b2, b3, b4, b5, b6;

			for (int i = 0; i < len; i++) {
				b1 = bytes[i];
				// Any byte with the high bit set rules out JIS at once.
				if (b1 > 0x7F) return false;
				if (i < len - 2) {
					b2 = bytes[i + 1];
					b3 = bytes[i + 2];
					// Returns on the first 0x1B escape sequence found; 7-bit data without one is
					// not JIS.
					if (b1 == 0x1B && b2 == 0x28 && b3 == 0x42) {
						return true;
					} else if (b1 == 0x1B && b2 == 0x28 && b3 == 0x4A) {
						return true;
					} else if (b1 == 0x1B && b2 == 0x28 && b3 == 0x49) {
						return true;
					} else if (b1 == 0x1B && b2 == 0x24 && b3 == 0x40) {
						return true;
					} else if (b1 == 0x1B && b2 == 0x24 && b3 == 0x42) {
						return true;
					}
				} else if (i < len - 3) {
					b2 = bytes[i + 1];
					b3 = bytes[i + 2];
					b4 = bytes[i + 3];
					if (b1 == 0x1B && b2 == 0x24 && b3 == 0x28 && b4 == 0x44) {
						return true;
					}

				} else if (i < len - 5) {
					b2 = bytes[i + 1];
					b3 = bytes[i + 2];
					b4 = bytes[i + 3];
					b5 = bytes[i + 4];
					b6 = bytes[i + 5];
					if (b1 == 0x1B && b2 == 0x26 && b3 == 0x40
						&& b4 == 0x1B && b5 == 0x24 && b6 == 0x42) {
						return true;
					}
				}
			}
			return false;
		}

		private static bool IsASCII(byte[] bytes) {
			int len = bytes.Length;
			for (int i = 0; i < len; i++) {
				if (bytes[i] > 0x7F) return false;
			}
			return true;
		}

		private static bool IsSJIS(byte[] bytes) {
			int len = bytes.Length;
			byte b1, b2;

			int countsjis = 0;
			for (int i = 0; i < len; i++) {
				b1 = bytes[i];
				// Single bytes are 7-bit values or in 0xA1–0xDF; lead and trail bytes outside
				// these ranges are handled below.
				if ((b1 <= 0x7F) || (0xA1 <= b1 && b1 <= 0xDF)) {
					countsjis++; // なるべくSJISとみなす
				} else if (i < len - 1) {
					b2 = bytes[i + 1];
					if (((0x81 <= b1 && b1 <= 0x9F) || (0xE0 <= b1 && b1 <= 0xFC)) &&
						((0x40 <= b2 && b2 <= 0x7E) || (0x80 <= b2 && b2 <= 0xFC))) {
						// Skips the trail byte of a valid pair.
						i++;
						countsjis++;
						continue;
					}
					// 8bit目が立っててSJIS、EUC、UTF-8のどれでもない場合
					return false;
				}
			}
			// Also returns true when a lone high byte ends the array, since the check above needs
			// a following byte.
			return true;
		}

		private static bool IsEUC(byte[] bytes) {
			int len = bytes.Length;
			byte b1, b2, b3;
			for (int i = 0; i < len; i++) {
				b1 = bytes[i];
				if (b1 > 0x7F) {  // 8bit目立ってる場合
					if (i < len - 1) { // まだ文字が残っている
						b2 = bytes[i + 1];
						// 全角文字 or 半角カタカナ
						if ((0xA1 <= b1 && b1 <= 0xFE && 0xA1 <= b2 && b2 <= 0xFE) ||
							(b1 == 0x8E && 0xA1 <= b2 && b2 <= 0xDF)) {
							i++;
							continue;
						} else if (i < len - 2) { // もう2バイト文字残っている
							b3 = bytes[i + 2];
							// 補助漢字
							if (b1 == 0x8F && 0xA1 <= b2 && b2 <= 0xFE
								&& 0xA1 <= b3 && b3 <= 0xFE) {
								i += 2;
								continue;
							} else {
								// 8bit目が立っててSJIS、EUC、UTF-8のどれでもない場合
								return false;
							}
						} else {
							// 8bit目が立っててSJIS、EUC、UTF-8のどれでもない場合
							return false;
						}
					}
				}
			}
			return true;
		}

		private static bool IsUTF8(byte[] bytes, out bool bom) {
			int len = bytes.Length;
			bom = false;
			byte b1, b2, b3, b4;
			int countutf8 = 0; // なるべくutf-8とみなす
			for (int i = 0; i < len; i++) {
				b1 = bytes[i];
				if (b1 > 0x7F) {  // 8bit目立ってる場合
					if (i < len - 1) { // まだ文字が残っている
						b2 = bytes[i + 1];
						// 2byte文字
						if (0xC0 <= b1 && b1 <= 0xDF &&
							0x80 <= b2 && b2 <= 0xBF) {
							i++;
							continue;
						} else if (i < len - 2) {
							// もう2バイト文字残っている
							b3 = bytes[i + 2];

							// Matches EF BB BF at any position, not only at the start.
							if (b1 == 0xEF && b2 == 0xBB && b3 == 0xBF) {
								bom = true;
								i += 2;
								countutf8++;
							} else if (0xE0 <= b1 && b1 <= 0xEF &&
								0x80 <= b2 && b2 <= 0xBF &&
								0x80 <= b3 && b3 <= 0xBF) {
								i += 2;
								countutf8++;
							} else if (i < len - 3) {
								// UTF8最長4byte
								b4 = bytes[i + 3];
								if (0xF0 <= b1 && b1 <= 0xF7 &&
									0x80 <= b2 && b2 <= 0xBF &&
									0x80 <= b3 && b3 <= 0xBF &&
									0x80 <= b4 && b4 <= 0xBF) {
									i += 3;
									countutf8++;
								} else {
									return false;
								}
							} else {
								// 8bit目が立っててSJIS、EUC、UTF-8のどれでもない場合
								return false;
							}
						} else {
							// 8bit目が立っててSJIS、EUC、UTF-8のどれでもない場合
							return false;
						}
					}
				}
			}
			// At least one three- or four-byte sequence or a BOM must have been seen.
			return countutf8 > 0; // なるべくutf-8とみなす
		}

		public static Encoding GetShiftJISEncoding() {
			// Replacement fallbacks substitute characters for bytes that cannot be converted
			// instead of throwing.
			return Encoding.GetEncoding(932, EncoderFallback.ReplacementFallback,
				DecoderFallback.ReplacementFallback);
		}

		public static String GetAbsolutePath(String basePath, String fileName) {
			if (String.IsNullOrEmpty(fileName)) return fileName;
			char separator = Path.DirectorySeparatorChar;
			// Both strings are lowercased and '/' becomes the separator, so the comparison ignores
			// case while the result keeps fileName's casing.
			string basePath2 = YenSuffix(basePath.Replace('/', separator).ToLower());
			string fileName2 = fileName.Replace('/', separator).ToLower();
			string path = "";
			int skip = fileName2.Length < basePath2.Length ? fileName2.Length : basePath2.Length;
			// Walks down from the shorter length to find the longest common prefix that ends at a
			// separator in both strings.
			for (; skip != 0; --skip) {
				if (skip < fileName2.Length && fileName2[skip] == separator
					&& skip < basePath2.Length && basePath2[skip] == separator
					&& basePath2.Substring(0, skip) == fileName2.Substring(0, skip)) {
					// Example: base "c:\a\b\" and file "c:\a\c\x.txt" match at skip 4, which gives
					// skip 5 and path "c\x.txt".
					++skip;
					path = fileName.Substring(skip);
					break;
				}
			}

			if (skip != 0) {
				int remainLevel = 0;
				int pathLevel = 0;
				// Counts the base's separators past the common prefix; in the example, one
				// separator gives one level.
				for (int i = skip; i < basePath2.Length; ++i) {
					if (separator == basePath2[i]) ++remainLevel;
				}

				for (int i = skip; i < skip; ++i) {
					if (separator == fileName2[i]) ++pathLevel;
				}

				if (remainLevel > pathLevel) {
					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < remainLevel - pathLevel; ++i) {
						// In the example, one "..\" is added, so the result is "..\c\x.txt".
						sb.Append(".." + separator);
					}
					path = sb.Append(path).ToString();
				}
			} else {
				// With no common prefix, fileName is returned unchanged.
				path = fileName;
			}

			if (path.Length > 0 && path[0] == Path.DirectorySeparatorChar) {
				path = path.Substring(1);
			}
			return path;
		}

		// 絶対パス,ネットワークパスの判定
		internal static bool IsRootedPath(string path) {
			// A leading double backslash is a network path; otherwise a drive letter followed by
			// ":\" and at least one more character is required.
			if (path.StartsWith(@"\\")) return true;
			if (path.Length > 3 && path.Substring(1, 2) == @":\") return true;
			return false;
		}
	}
}
