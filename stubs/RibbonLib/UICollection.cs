// Part of the RibbonLib stand-in (the framework's own collection behind IUICollection): a list of
// gallery items or categories that tells its gallery to rebuild its drop-down when it changes.
using System;
using System.Collections.Generic;
using System.Drawing;
using RibbonLib.Interop;

namespace RibbonLib
{
	internal class UICollection : IUICollection
	{
		private readonly List<object> items = new List<object>();

		/// <summary>内容が変わったときに発生します。</summary>
		internal event EventHandler Changed;

		internal IList<object> Items
		{
			get { return this.items; }
		}

		public void GetCount(out uint count)
		{
			count = (uint)this.items.Count;
		}

		public void GetItem(uint index, out object item)
		{
			item = this.items[(int)index];
		}

		public void Add(object item)
		{
			this.items.Add(item);
			this.OnChanged();
		}

		public void RemoveAt(uint index)
		{
			this.items.RemoveAt((int)index);
			this.OnChanged();
		}

		public void Clear()
		{
			this.items.Clear();
			this.OnChanged();
		}

		private void OnChanged()
		{
			EventHandler handler = this.Changed;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>ビットマップをそのまま持つ画像。</summary>
	internal class UIImage : IUIImage
	{
		internal UIImage(Bitmap bitmap)
		{
			this.Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; private set; }
	}
}
