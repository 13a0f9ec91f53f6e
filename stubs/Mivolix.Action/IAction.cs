// Stand-in for the host program's action SDK: what the host calls on an action.
using System;
using System.ComponentModel;

namespace Mivolix.Action
{
	/// <summary>
	/// An action that the host hands captured files, runs and saves.
	/// </summary>
	public interface IAction
	{
		Guid Id { get; }

		string Name { get; set; }

		Guid TypeId { get; }

		event ProgressChangedEventHandler ProgressChanged;

		void AddFile(IFileInfo fileInfo);

		void DoAction();

		bool Cancel();

		void Save(string fileName);

		void SetParameter(string name, object value);
	}

	/// <summary>
	/// A captured file.
	/// </summary>
	public interface IFileInfo
	{
		string FileName { get; }
	}

	/// <summary>
	/// A captured file on disk.
	/// </summary>
	public class ActionFileInfo : IFileInfo
	{
		private string m_FileName;

		public ActionFileInfo(string fileName)
		{
			m_FileName = fileName;
		}

		public string FileName
		{
			get { return m_FileName; }
		}
	}
}
