/*
 * The kind of device the game runs on.
 */
namespace IXBERO.Native2
{
	public enum DeviceFormFactor
	{
		Phone,
		Tablet
	}
}
