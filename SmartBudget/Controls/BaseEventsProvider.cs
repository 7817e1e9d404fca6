/*
 * Raises the three column events on request and turns each one into a yes/no answer for the
 * caller.
 */
using LanvoNo.SmartBudget.Interfaces;

namespace LanvoNo.SmartBudget.Controls
{
	public class BaseEventsProvider : IBaseEventsProvider, IBaseEvents
	{
		#region IBaseEvents Members

		public event ColumnHandler CallDictionary;

		public event ColumnHandler Validate;

		public event ColumnHandler Changed;

		#endregion

		#region IBaseEventsProvider Members

		/// <summary>
		/// Returns true when nothing is subscribed. With several handlers, the multicast call
		/// returns only the last handler's result. The same holds for OnValidate and OnChanged.
		/// </summary>
		public virtual bool OnCallDictionary(IDataCoordinates coord, object value)
		{
			return (this.CallDictionary == null) || this.CallDictionary(coord, value);
		}

		public virtual bool OnValidate(IDataCoordinates coord, object value)
		{
			return (this.Validate == null) || this.Validate(coord, value);
		}

		public virtual bool OnChanged(IDataCoordinates coord, object value)
		{
			return (this.Changed == null) || this.Changed(coord, value);
		}

		#endregion
	}
}
