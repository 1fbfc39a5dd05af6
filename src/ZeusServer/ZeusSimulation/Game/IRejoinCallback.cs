/*
 * Callbacks for rejoining a game and for completion of preloading.
 */
using UnityEngine;

namespace ZeusServer.ZeusSimulation.Game
{
    public interface IRejoinCallback
	{
        void NotifyRejoin();
		void NotifyPreloadComplete();
	}
}
