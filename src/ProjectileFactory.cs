/*
 * Prepares one pool per projectile row, keyed by name. Each pool uses one of three template copies
 * of the shared prefab, and each template carries a different projectile component.
 * createProjectile takes an object from that pool, sets its sprite from the projectile atlas,
 * builds an impact behavior from the model's string and initialises it. free clears the
 * projectile's state and returns it to the pool under the same name.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectileFactory
{
	private BattleMap world;
	private Transform projPool;

	public ProjectileFactory(BattleMap world, Transform container)
	{
		this.world = world;
		projPool = container;

		setupPools();
	}

	private void setupPools()
	{
		GameObject spellDefaultRef = Resources.Load<GameObject>("items/projectiles/Projectile");
		IList<ProjectileModel> projInfoCollection = ProjectileModel.getAllExcelRows();

		// Three instantiated copies act as templates. The component added to each one decides
		// which projectile class the pooled objects run.
		GameObject standardProjsPrefabRef = GameObject.Instantiate(spellDefaultRef);
		GameObject waveBallsPrefabRef = GameObject.Instantiate(spellDefaultRef);
		GameObject ballisticPrefabRef = GameObject.Instantiate(spellDefaultRef);
		standardProjsPrefabRef.AddComponent<Projectile>();
		waveBallsPrefabRef.AddComponent<WaveBallProjectile>();
		ballisticPrefabRef.AddComponent<BallisticProjectile>();

		for (int i = 0; i < projInfoCollection.Count; i++)
		{
			// ProjectileClass picks the template; rows with any other class string get no pool.
			switch (projInfoCollection[i].ProjectileClass)
			{
				case "Projectile":
					PoolSystem.initPrefabPool(projInfoCollection[i].Name, standardProjsPrefabRef, projPool, 0, 20);
					break;
				case "Ballistic":
					PoolSystem.initPrefabPool(projInfoCollection[i].Name, ballisticPrefabRef, projPool, 0, 20);
					break;
				case "WaveBall":
					PoolSystem.initPrefabPool(projInfoCollection[i].Name, waveBallsPrefabRef, projPool, 0, 20);
					break;
			}
		}
	}

	public Projectile createProjectile(ProjectileModel projectileInfo, BattleMapGameEntity shooter, int damage, int damageRadius, 
        Vector2 target, bool showDamageFloatingNumberOnInpact, bool criticalHit)
	{
		// Needs a pool registered by setupPools for this name.
		GameObject projectileStructure = PoolSystem.newObject(projectileInfo.Name);
        projectileStructure.transform.SetParent(projPool);
        projectileStructure.name = projectileInfo.Name;

		setSprite(projectileStructure, projectileInfo);
        Projectile.IProjImpactBehaviour impactBeh = createProjImpactBehaviour(shooter, projectileInfo);

		// GetComponent<Projectile> also finds the Ballistic and WaveBall components, since both
		// are used as Projectile.
		Projectile projectile = projectileStructure.GetComponent<Projectile>();
		projectile.init(world, shooter, target, damage, damageRadius, projectileInfo, showDamageFloatingNumberOnInpact, criticalHit, impactBeh);

		return projectile;
	}

	/// <summary>
	/// destroy runs on the projectile before the object goes back to the pool keyed by its model
	/// name.
	/// </summary>
	public void free(Projectile p)
	{
		p.destroy();
		PoolSystem.free(p.projModel.Name, p.gameObject);
	}

	void setSprite(GameObject projectileStructure, ProjectileModel projectileInfo)
	{
		SpriteRenderer projectileSprite = projectileStructure.GetComponent<SpriteRenderer>();
        projectileSprite.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(projectileInfo.ExportName, "FullAtlas/units_projectiles_carts");	
	}

	/// <summary>
	/// Reuses the existing component when there is one and adds it otherwise: IsBallistic gives
	/// BallisticProjectile, and any other model gives WaveBallProjectile.
	/// </summary>
	private Projectile addProjectileComponent(GameObject gameObj, BattleMapGameEntity shooter, Vector2 target, int damage, int damageRadius, ProjectileModel projectileInfo , bool showDamageFloatingNumberOnInpact, bool criticalHit)
	{
		Projectile newProj = null;
        Projectile.IProjImpactBehaviour impactBeh = createProjImpactBehaviour(shooter, projectileInfo);
        
        if (projectileInfo.IsBallistic)
        {
            BallisticProjectile bProj = gameObj.GetComponent<BallisticProjectile>();
            if (bProj == null)
                bProj = gameObj.AddComponent<BallisticProjectile>();
            bProj.init(world, shooter, target, damage, damageRadius, projectileInfo , showDamageFloatingNumberOnInpact, criticalHit, impactBeh);
            newProj = bProj;
        }else {
            WaveBallProjectile proj = gameObj.GetComponent<WaveBallProjectile>();
            if (proj == null)
                proj = gameObj.AddComponent<WaveBallProjectile>();
		    proj.init(world, shooter, target, damage, damageRadius, projectileInfo, showDamageFloatingNumberOnInpact, criticalHit, impactBeh);
            newProj = proj;
        }

        return newProj;
    }

    /// <summary>
    /// Maps the model's ImpactBehaviour string to a behavior object; unmatched strings leave it
    /// null.
    /// </summary>
    private Projectile.IProjImpactBehaviour createProjImpactBehaviour(BattleMapGameEntity shooter, ProjectileModel projModel)
    {
        Projectile.IProjImpactBehaviour impactBeh = null;
        switch(projModel.ImpactBehaviour)
        {
            case "Revive":
                impactBeh = new ImpactReviveBehaviour();
                break;
            case "Heal":
                impactBeh = new ImpactHealBehaviour();
                break;
            case "Poses":
                impactBeh = new ImpactHealBehaviour();
                break;
            case "Damage":
                impactBeh = new ImpactDamageBehaviour();
                break;
        }

        return impactBeh;
    }
}
