// Stand-in for the host program's action SDK: the error an action reports to the host.
using System;

namespace Mivolix.Action
{
	/// <summary>
	/// An action's job failed.
	/// </summary>
	public class ActionException : Exception
	{
		public ActionException(string message)
			: base(message)
		{
		}

		public ActionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
