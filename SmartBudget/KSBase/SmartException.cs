/*
 * Exception that carries a message intended for display to the user.
 */
using System;

using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.KSBase
{
	public class SmartException : Exception
	{
		private readonly string m_message = "";

		public string UserMessage
		{
			get { return this.m_message; }
		}

		/// <summary>
		/// The text is stored only in UserMessage; the base Exception is built without it.
		/// </summary>
		public SmartException(string message)
		{
			this.m_message = message;
		}
	}
}
