using System;
using System.Collections.Generic;

namespace TalroRix.Zaltavio
{
    /// <summary>
    /// ファイル名の C# ジェネリック リスト<String> クラスです。
    /// </summary>
    public class FileList : List<String>
    {
        /// <summary>
        /// 新しいファイルリストインスタンスを初期化します。
        /// </summary>
        public FileList() { }
    }
}
