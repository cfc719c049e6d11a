/*
 * Contract for audio updaters that expose a recycle object and update.
 */
using System;

namespace Boost
{
	interface IAudioUpdate
	{
		object GetRecycleObject();
		void Update(IServiceProvider services, AudioService audio);
	}
}
