/*
 * Integer holder with optional bounds that clamps on read and can be reset to its starting value.
 */
using System;
using System.Linq;

namespace MindTexPro
{
	public class IntVal
	{
		private int _value;
		/// <summary>
		/// The setter stores the value unclamped; with bounds 0 to 10, setting 15 reads back as 10.
		/// </summary>
		public int value { get { return Math.Min(maxVal, Math.Max(minVal, _value)); } set { this._value = value; } }
		public int initialValue;

		public int minVal = int.MinValue;
		public int maxVal = int.MaxValue;

		public IntVal(int initialValue)
		{
			value = this.initialValue = initialValue;
		}
		public IntVal(int initialValue, int minVal = int.MinValue, int maxVal = int.MaxValue)
		{
			value = this.initialValue = initialValue;
			this.minVal = minVal;
			this.maxVal = maxVal;
		}

		public void ResetToInitialValue()
		{
			value = initialValue;
		}
	}
}
