/*
 * Skips straight to gameplay by moving to InGameState as soon as the intro state starts.
 */
using UnityEngine;

public class IntroState : GameState<IntroState>
{
	protected override void OnStart ()
	{
        GameState.TransitionTo<InGameState>(false);
    }
}
