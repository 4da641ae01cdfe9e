/*
 * Loads icon images by resource name for MainForm's current project and caches them per name.
 * GetImage clears the cache when the project changes and, on a miss, calls LoadImage, which reads
 * either an attached resource or a file on disk.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace TalroRix.Contexer
{
	/// <summary>
	/// シートのタブやナビゲーションに表示するアイコン画像を、資源の名前から読み込んで覚えておくサービスです。
	/// </summary>
	public class IconService : EmptyService
	{
		private readonly MainForm mainForm;
		private readonly Dictionary<string, Image> images = new Dictionary<string, Image>();
		/// <summary>
		/// Project the cached images belong to; it is compared by reference on each call.
		/// </summary>
		private Project cachedProject;

		internal IconService(MainForm mainForm)
		{
			this.mainForm = mainForm;
		}

		/// <summary>
		/// 資源の名前（"ctp:"で始まる添付資源、またはファイルのパス）の画像を返す。見つからなければnull。
		/// </summary>
		internal Image GetImage(object resourceName)
		{
			string name = Model.CastString(resourceName);
			if (string.IsNullOrEmpty(name))
				return null;
			Project project = mainForm.Project;
			if (project == null)
				return null;
			// プロジェクトが替わったら覚えた画像は使わない
			if (cachedProject != project)
			{
				images.Clear();
				cachedProject = project;
			}
			Image image;
			if (images.TryGetValue(name, out image))
				return image;
			image = LoadImage(project, name);
			// Misses are stored too, so a null result is kept and the resource is not read again
			// until the project changes.
			images[name] = image;
			return image;
		}

		private static Image LoadImage(Project project, string name)
		{
			try
			{
				if (AttachedResource.IsCtpPath(name))
				{
					AttachedResource resource;
					// Drops the four-character prefix to get the attached resource's name; a
					// missing resource or one without a body gives no icon.
					if (!project.TryGetAttachedResource(name.Substring(4), out resource) || resource.Body == null)
						return null;
					using (MemoryStream stream = new MemoryStream(resource.Body))
					using (Image source = Image.FromStream(stream))
					{
						// Copying into a new Bitmap lets the stream be disposed, since an image
						// from Image.FromStream needs its stream kept open.
						return new Bitmap(source);
					}
				}
				string path = project.ResolveResourcePath(name, ContextLayout.ControlKind.PictureBox);
				if (string.IsNullOrEmpty(path) || !File.Exists(path))
					return null;
				using (Image source = Image.FromFile(path))
				{
					return new Bitmap(source);
				}
			}
			catch (Exception)
			{
				// 画像として読めない資源はアイコンなしとして扱う
				return null;
			}
		}
	}
}
