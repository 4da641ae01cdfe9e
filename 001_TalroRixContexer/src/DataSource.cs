using System;
//Contexer - Context Explorer

namespace TalroRix.Contexer
{

	/// <summary>
	/// DataSource class.
	/// </summary>
	/// <remarks>
	/// Contexer 3.0 works with different sources of data: 
	/// 1. Microsoft SQL Server
	/// 2. Microsoft Access Database
	/// 3. Microsoft Excel Worksheet
	/// 4. XML Files (any specifications)
	/// 5. CSV files
	/// 
	/// To work with these and other possibly data, there is a DataSource abstract class.  
	/// All others DataSource classes is inreited from abstract DataSource Class.
	/// </remarks>
	/// 
	public abstract class DataSource
	{
		/// <summary>
		/// Only the Id is set here; Name, Location and credentials stay null until assigned or
		/// copied.
		/// </summary>
		public DataSource(string id)
		{
			m_id = id;
		}

		public string Id
		{ //Отображается в дереве
			get { return m_id; }
			set { m_id = value; }
		}
		
		public string Name
		{  //Отображается в заголовке
			get { return name; }
			set { name = value; }
		}
		
		/// <summary>
		/// Falls back to Id when Name is null or empty, so a source with no Name still shows a
		/// label.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if(!String.IsNullOrEmpty(name))
					return name;

				return m_id;
			}
		}

		public string Location
		{
			get { return dataLocation; }
			set { dataLocation = value; }
		}

		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}
		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		/// <summary>
		/// Shows that the DataSource is available.
		/// </summary>
		public virtual bool IsAvailable
		{
			get {return true;}
		}

		/// <summary>
		/// Copies location, credentials and Name but leaves Id and the error flag unchanged, so the
		/// target keeps its own identity and error state.
		/// </summary>
		internal virtual void CopyFrom(DataSource ds)
		{
			userName = ds.UserName;
			password = ds.Password;
			dataLocation = ds.Location;
			name = ds.Name;
		}

		/// <summary>
		/// Has error flag.
		/// </summary>
		public virtual bool HasError
		{
			get	{return hasError;}
		}

		/// <summary>
		/// Label follows Id, not DisplayName, so setting Name does not change it.
		/// </summary>
		public virtual string Label
		{
			get	{return Id;}
		}

		/// <summary>
		/// Resets the Error condition.
		/// </summary>
		public virtual void ResetError()
		{
			hasError = false;
		}

		/// <summary>
		/// Raises the Error via HasError flag.
		/// </summary>
		public virtual void RaiseError()
		{
			hasError = true;
		}

		/// <summary>
		/// Resets the Error condition and tries to reinitialize the Data Source
		/// </summary>
		/// <returns>TRUE if retry is OK</returns>
		public virtual bool Retry()
		{
			// The base class has nothing to reinitialize, so clearing the error is the whole retry
			// and it always reports success.
			ResetError();

			return true; // if OK
		}

		/// <summary>
		/// The base returns null rather than an empty array, so callers must handle null.
		/// </summary>
		internal virtual string[] GetStoredNames(DataPersistence m)
		{
			return null;
		}

		public enum ExistState  {None = 0, Exist = 1, NotExist=2}

		internal abstract string ConnectionCaption
		{
			get;
		}

		internal abstract string ConnectionString
		{
			get;
			set;
		}

		private string m_id;
		private string dataLocation;
		private string userName;
		private string password;
		
		/// <summary>
		/// Plain numeric codes rather than an enum; the numbers skip from ten to twenty.
		/// </summary>
		internal const int CodeOne = 1;
		internal const int CodeTwo = 2;
		internal const int CodeThree = 3;
		internal const int CodeFour = 4;
		internal const int CodeFive = 5;
		internal const int CodeSix = 6;
		internal const int CodeSeven = 7;
		internal const int CodeEight = 8; 
		internal const int CodeNine = 9;
		internal const int CodeTen = 10;
		internal const int CodeTwenty = 20;

		protected string name;

		/// <summary>
		/// Shows that the error has occured.
		/// Works in the conjunction with the HasError property
		/// </summary>
		protected bool hasError;
	}
}
