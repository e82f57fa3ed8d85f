/*
 * Destroys its game object once its particle system stops, or on the first Update if none is
 * attached. It uses AssetPool when useAssetPool is set and plain Destroy otherwise.
 */
using UnityEngine;
using SoldaVo.TidyTileMapper.Utilities;

public class DestroyParticle : PickupEffect {
	
	private ParticleSystem particle;
	public bool useAssetPool;

	public override void Initialize(TileBoundObject tbo, TileBoundObject receiverObject) {
		// NOOP
	}
	
	private void Start() {
		particle = GetComponent<ParticleSystem>();
		if (particle == null) {
			Complete();
		}
	}
	
	private void Complete() {
		if (useAssetPool == true){
			AssetPool.Destroy(gameObject);
		}else{
			Destroy(gameObject);
		}
	}
	
	private void Update() {
		if (particle == null || !particle.IsAlive()) {
			Complete();
		}
	}
	
}
