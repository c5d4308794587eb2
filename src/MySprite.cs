/*
 * Controls one coin or prize body on the table. It grows toward a target scale, runs its spawn
 * particle effects, and tells MainGame when it drops below a height or is collected, then destroys
 * itself. showParticle either runs the live sequence, or attaches the ring at once for collection
 * types while loading. In the live sequence the explosion plays with gravity off, and startFall
 * adds the ring one second later. onTable gates all per-step work, so clearing it stops both
 * scaling and the fall check.
 */
using UnityEngine;

public class MySprite : MonoBehaviour{
	private const float FallY = -0.8f;
	
	private MainGame mainGame;
	private Config.SpriteData spriteData;
	
	private Transform particle_spring;
	
	/// <summary>
	/// False means the sprite has already been reported as gone or is a display-only copy, so
	/// FixedUpdate skips it.
	/// </summary>
	private bool onTable = true;
	private int colorIndex = -1;
	
	private bool scaling = false;
	private Vector3 scaleTo;
	private float scaleSpeed = 0.3f;
	
	private bool isNew = true;
	
	public int ColorIndex{
		get{
			return colorIndex;
		}
		set{
			colorIndex = value;
		}
	}
	public bool isOnTable(){
		return onTable;
	}
	public bool OnTable{
		set{
			onTable = value;
		}
	}
	
	public MainGame MainGame{
		set{
			mainGame = value;
		}
	}
	
	public Config.SpriteData SpriteData{
		get{
			return spriteData;
		}
		set{
			spriteData= value;
		}
	}
	
	
	
	public void showParticle(Transform explode, Transform spring, bool isLoading){
		if (isLoading == false){
			particle_spring = spring;
			
			rigidbody.useGravity = false;
			
			Transform t = (Transform)Instantiate(explode);
			t.parent = this.transform;
			t.localPosition = Vector3.zero;
			t.rotation = Quaternion.identity;
			t.gameObject.name = "particle_explode";
			
			// Gravity stays off while the explosion plays for one second; startFall turns it back
			// on and removes the explosion child.
			Invoke("startFall", 1.0f);
		}else if (spriteData.isType(Config.SpriteType.COLLECTION) && spring){
			startSpringParticle(spring);
		}
	}
	void startFall(){
		rigidbody.useGravity = true;
		
		Transform t = transform.FindChild("particle_explode");
		if (t != null){
			Destroy(t.gameObject);
		}
		
		if (particle_spring != null){
			startSpringParticle(particle_spring);
		}
	}
	public void startSpringParticle(Transform particle_spring){
		if (particle_spring != null){
			Transform t = (Transform)Instantiate(particle_spring);
			t.parent = this.transform;
			t.localPosition = Vector3.zero;
			t.rotation = Quaternion.identity;
			t.gameObject.name = "particle_ring";
			
			particle_spring = null;
			
			if (spriteData.isType(Config.SpriteType.TROPHY)){
				// Only trophies lose their ring, four seconds after it appears.
				Invoke("removeParticle", 4.0f);
			}
		}
	}
	void removeParticle(){
		Transform t = transform.FindChild("particle_ring");
		if (t != null){
			Destroy(t.gameObject);
		}
	}
	
	public void scaleto(Vector3 scale){
		scaleTo = scale;
		scaleSpeed =0.3f;
		scaling = true;
	}
	
	// Use this for initialization
	void Start () {
	}
	
	void FixedUpdate () {
		if (onTable){
			if (scaling){
				// Each axis grows linearly and is clamped at its target. At 0.3 per second and a
				// 0.02 s step, each axis grows 0.006 per step. A target smaller than the current
				// scale is reached in one step.
				float delta = Time.fixedDeltaTime * scaleSpeed;
				Vector3 scale = transform.localScale;
				scale.x += delta;if (scale.x > scaleTo.x){scale.x  = scaleTo.x;}
				scale.y += delta;if (scale.y > scaleTo.y){scale.y  = scaleTo.y;}
				scale.z += delta;if (scale.z > scaleTo.z){scale.z  = scaleTo.z;}
				transform.localScale = scale;
				
				if (scale.x >= scaleTo.x &&
				    scale.y >= scaleTo.y &&
				    scale.z >= scaleTo.z ){
					scaling = false;
				}
			}
			
			// A drop below FallY is reported once as a loss (false). onTable is cleared first so
			// later steps skip this check, and the object is removed one second later.
			if (transform.position.y < FallY){
				onTable = false;
				mainGame.spriteFall(this.gameObject, false);
				Destroy(this.gameObject, 1.0f);
			}
		}
	}
	
	public bool IsNew{
		set{
			isNew = value;
		}
	}
	
	void OnCollisionEnter(Collision collision){ 
		
		const float SPEED = 1.0f;
		
		float speed = collision.relativeVelocity.magnitude;
		if (speed > SPEED){
			if (isNew){
				if (audio != null){
					audio.Play();
				}
				if (SpriteData.isType(Config.SpriteType.COMBO)){
					mainGame.shake(3, 4.0f);
				}
			}
			// Only the first impact faster than 1.0 plays sound or shakes; slower contacts leave
			// isNew set.
			isNew = false;
		}
	} 
	
	/// <summary>
	/// Collection path: the same teardown as falling off, but reported to spriteFall with true.
	/// </summary>
	public void bingo(){
		if (mainGame != null){
			onTable = false;
			mainGame.spriteFall(this.gameObject, true);
			Destroy(this.gameObject, 1.0f);
		} 
	}
	
	
}
