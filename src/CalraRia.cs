/// <summary>
/// Holds an Init and an Update whose bodies are empty, so calling either does nothing.
/// </summary>
public class CalraRia {
	public void Init() {
	}

	public void Update() {
	}
}
