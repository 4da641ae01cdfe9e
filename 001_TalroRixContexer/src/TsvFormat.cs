/*
 * Configures the delimited-text importer for tab-separated files, with no field quoting, the name
 * "TSV", the extension txt and the TSV input kind.
 */
using System;
using static TalroRix.Contexer.Context;

namespace TalroRix.Contexer
{
	/// <summary>
	/// タブ区切りのフォーマット実装
	/// </summary>
	internal class TsvFormat : DelimitedTextImporter
	{
		internal TsvFormat(DataManager dManager)
			: base(dManager)
		{
		}


		internal override string Delimiter
		{
			get { return "\t"; }
		}

		internal override bool QuoteFields
		{
			get { return false; }
		}

		public override String DisplayName
		{
			get { return "タブ区切り形式"; }
		}

		public override string Name
		{
			get { return "TSV"; }
		}

		public override string Extension
		{
			get { return "txt"; }
		}


		internal override ConnectionClass.InputType InputKind
		{
			get { return ConnectionClass.InputType.TSV; }
		}
    }
}
