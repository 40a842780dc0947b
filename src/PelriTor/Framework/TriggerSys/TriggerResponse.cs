namespace PelriTor.Framework.TriggerSys
{
	/// <summary>
	/// What a Trigger does when it fires. Each game response is a subclass that does its one job in fire.
	/// </summary>
	public abstract class TriggerResponse
	{
		public abstract void fire();
	}
}
