using UnityEngine;
using UnityEngine.Events;

public class ColliderEvents : MonoBehaviour {
	public UnityAction<Collision2D> OnCollisionEnterEvent = collision => { };
	public UnityAction<GameObject> OnTriggerEnterEvent = other => { };

	void OnCollisionEnter2D(Collision2D collision) {
		OnCollisionEnterEvent(collision);
	}

	// Hands on this object, the obstacle, rather than the collider that entered it.
	void OnTriggerEnter2D(Collider2D other) {
		OnTriggerEnterEvent(gameObject);
	}
}
