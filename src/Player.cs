/*
 * Wraps the player object spawned from a prefab and exposes its physics body. Setting Lifes also
 * changes its look and collision mode. Above one life it shows the full sprite and its collider
 * becomes a trigger, so contacts raise trigger events instead of physical collisions.
 */
using UnityEngine;

public class Player {
	private Rigidbody2D m_Rig;
	private SpriteRenderer m_Renderer;
	private Collider2D m_Collider2D;

	private Sprite m_EmptySprite;
	private Sprite m_FullSprite;

	private int m_Lifes;

	public GameObject GameObj { get; private set; }
	public bool IsSimulated { get { return m_Rig.simulated; } }

	public int Lifes {
		get {
			return m_Lifes;
		}

		// For example, 2 gives the full sprite and a trigger collider, while 1 or 0 gives the
		// empty sprite and a solid collider.
		set {
			m_Lifes = value;
			if (m_Renderer != null) {
				m_Renderer.sprite = value > 1 ? m_FullSprite : m_EmptySprite;
			}
			if (m_Collider2D != null) {
				m_Collider2D.isTrigger = value >= 2;
			}
		}
	}

	public Player(string prefabPath, Vector3 pos) {
		GameObj = Object.Instantiate(Resources.Load<GameObject>(prefabPath), pos, Quaternion.identity);
		m_Rig = GameObj.GetComponent<Rigidbody2D>();
		m_Renderer = GameObj.GetComponent<SpriteRenderer>();
		m_Collider2D = GameObj.GetComponent<Collider2D>();
		m_EmptySprite = Resources.Load<Sprite>("Sprites/tapCharEmpty");
		m_FullSprite = Resources.Load<Sprite>("Sprites/tapChar");
	}

	public void SetSimulated(bool enabled) {
		m_Rig.simulated = enabled;
	}

	public void ResetForces() {
		m_Rig.velocity = Vector2.zero;
		m_Rig.angularVelocity = 0f;
	}

	/// <summary>
	/// This replaces the velocity rather than adding to it. AddAngularVelocity likewise sets the
	/// spin outright.
	/// </summary>
	public void ApplyForce(Vector2 force) {
		m_Rig.velocity = force;
	}

	public void AddAngularVelocity(float torque) {
		m_Rig.angularVelocity = torque;
	}

	public void AddTorque(float torque) {
		m_Rig.AddTorque(torque, ForceMode2D.Impulse);
	}
}
