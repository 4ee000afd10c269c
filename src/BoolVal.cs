/*
 * Mutable boolean holder that remembers its starting value so it can be restored.
 */
namespace MindTexPro
{
	public class BoolVal
	{
		public bool value;
		public bool initialValue;

		public BoolVal(bool initialValue)
		{
			value = this.initialValue = initialValue;
		}

		public void ResetToInitialValue()
		{
			value = initialValue;
		}
	}
}
