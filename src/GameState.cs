/// <summary>
/// All states share one current state: TransitionTo makes the single shared T current and calls its
/// OnStart, and Update calls its OnUpdate once a state is set. The instance is reused, so
/// re-entering a state runs OnStart again on its old fields.
/// </summary>
public abstract class GameState {
	private static GameState s_Current;

	public static void TransitionTo<T>(bool flag) where T : GameState<T>, new() {
		s_Current = Singleton<T>.Instance;
		s_Current.OnStart();
	}

	public static void Update() {
		if (s_Current != null) s_Current.OnUpdate();
	}

	protected virtual void OnStart() { }

	protected virtual void OnUpdate() { }
}

public abstract class GameState<T> : GameState where T : GameState<T>, new() {
}
