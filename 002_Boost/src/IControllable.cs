/*
 * Contract for objects that handle controller input, returning a bool result.
 */
namespace Boost
{
	interface IControllable
	{
		bool Input(Controller controller);
	}
}
