/*
 * Attribute that carries a single string of method call parameters.
 */
using System;

namespace LanvoNo.SmartBudget.KSBase
{
	public class CallParametersAttribute : Attribute
	{
		public readonly string methodParams;

		public CallParametersAttribute(string methodParameters)
		{
			this.methodParams = methodParameters;
		}
	}
}
