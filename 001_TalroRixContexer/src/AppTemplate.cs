/*
 * Describes one application template: a numeric id, the owning project, a location, an app code, a
 * name, optional vendor details and a string-keyed bag of extra values. When ImportProject is set,
 * the AppCode and Name getters, the Name setter and Description all go to that imported project
 * instead of the local fields, so local values only show while no import is attached. The vendor
 * properties return null until VendorInfo is assigned.
 */
using System;
using System.Collections.Generic;

namespace TalroRix.Contexer {
    /// <summary>
    ///     例示アプリケーションを表すクラス。
    /// </summary>
    public class AppTemplate
        {
        internal const int DefaultLimit = 34;
        internal const int ModeOne = 1;
        internal const int ModeTwo = 2;
        internal const int ModeThree = 3;
        internal const int ModeFive = 5;
        int id;
        string location;
        string templateAppCode;
        string appName;
        protected Project project;
        Project importProject;
        ProductVendorInfo vendorInfo;
        Dictionary<string,object> additionalData = new Dictionary<string, object>();

        internal AppTemplate(int id, Project project)
            {
            this.id = id;
            this.project = project;
            }

        public int No => id;

        public string Location
            {
            get { return location; }
            set { location = value; }
            }

        public virtual string AppCode
            {
            get
                {
                // An imported project takes precedence here, but the setter still writes only the
                // local field, so a value set while an import is attached stays hidden until
                // ImportProject is cleared.
                if (importProject == null) return templateAppCode;
                return importProject.AppCode;
                }
            set { templateAppCode = value; }
            }

        public string VendorProductId => vendorInfo?.VendorProductId;

        public string VendorId => vendorInfo?.VendorId;

        public string Version => vendorInfo?.Version;

        public Project Project => project;

        public Project ImportProject
            {
            get { return importProject; }
            set { importProject = value; }
            }

        internal ProductVendorInfo VendorInfo
            {
            get { return vendorInfo; }
            set { vendorInfo = value; }
            }

        public string Name
            {
            get
                {
                if (importProject == null) return appName;
                return importProject.Name;
                }
            set
                {
                // Writes go where reads come from, so setting Name while an import is attached
                // renames the imported project and leaves appName untouched.
                if (importProject != null)
                    {
                    importProject.Name = value;
                    }
                else
                    {
                    appName = value;
                    }
                }
            }

        public string Description =>
            importProject == null
                ? "(利用不可)"
                : importProject.SourceUrl;

        /// <summary>
        ///     任意のデータを取得する。
        /// </summary>
        /// <typeparam name="T">任意の型。</typeparam>
        /// <param name="key">任意の名前。</param>
        /// <returns>値、キーが存在しなければnull。</returns>
        internal T GetValue<T>(string key)
            {
            if (key == null)
                return default(T);
            // A missing key leaves value null, so reference and nullable T get null back; unboxing
            // null into a non-nullable value type throws, and so does a stored value of another
            // type.
            additionalData.TryGetValue(key, out var value);
            return (T) value;
            }

        /// <summary>
        ///     任意のデータを設定する。
        /// </summary>
        /// <param name="key">任意の名前。</param>
        /// <param name="value">値。</param>
        internal void SetValue(string key, object value)
            {
            if (key == null) return;
            // Indexer assignment adds a new key or overwrites an existing one; a null key is
            // dropped before it reaches the dictionary, which would throw on it.
            additionalData [key] = value;
            }
        }
    }
