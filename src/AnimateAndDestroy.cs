using UnityEngine;

public class AnimateAndDestroy : PickupEffect {
	
	public GameObject animationTarget;
	public Renderer targetRenderer;
	
	private GameTile tile;
	private Transform pTransform;
	
	public override void Initialize(TileBoundObject tbo, TileBoundObject receiverObject) {
		this.tile = tbo.GetParentTile();
		this.pTransform = transform;
		
		ColorableEntity colorableEntity = GetComponent<ColorableEntity>();
		if (colorableEntity != null) {
			colorableEntity.SetColor(tbo.GetObjectColors());
		}
		
		if (targetRenderer != null) {
			// Tinted with the receiver's first color, while the colorable parts take the picked-up
			// object's colors.
			targetRenderer.material.color = receiverObject.GetObjectColor(0);
		}
	}
	
	private void Start() {
		if (animationTarget == null) {
			Complete();
			return;
		} else {
			animationTarget.animation.Play();
		}
	}
	
	private void Update() {
		// Keep us locked to the tile we generated at:
		pTransform.position = tile.position;
		
		// Destroy waits for the frame's end, so this still runs once after Start found no target.
		if (animationTarget == null || !animationTarget.animation.isPlaying) {
			Complete();
		}
		
	}
	
	private void Complete() {
		Destroy(gameObject);
	}
	
}
