/*
 * An album's id and display name, both set once in the constructor and read through properties
 * with no setters.
 */
namespace PicasaAction
{
	/// <summary>
	/// 앨범 식별자와 이름.
	/// </summary>
	public class AlbumInfo
	{
		#region FIELDS

		private string m_Id;
		private string m_Name;

		#endregion FIELDS

		#region Construction

		public AlbumInfo(string id, string name)
		{
			m_Id = id;
			m_Name = name;
		}

		#endregion Construction

		#region PROPERTIES

		public string Id
		{
			get { return m_Id; }
		}

		public string Name
		{
			get { return m_Name; }
		}

		#endregion PROPERTIES
	}
}
