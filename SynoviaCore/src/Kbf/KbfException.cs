using System;

namespace Synovia.Core.Kbf
{
	/// <summary>
	/// Generic Kbf exception.
	/// </summary>
	public class KbfException : Exception
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public KbfException()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">Message.</param>
		public KbfException(string message) : base(message)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="innerException">Inner exception.</param>
		public KbfException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
