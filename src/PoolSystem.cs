/*
 * Holds the game's object pools as static state shared by every caller. Prefab pools come in two
 * kinds: named fields set by dedicated init methods, and a string-keyed dictionary filled by
 * initPrefabPool and reached through getPool, free, newObject and hasAvaliableObjects. Every
 * prefab pool is built by createPrefabPool, and several init methods also pass the new pool to the
 * LoadPoolsAsync singleton. The Pool<T> instances are built when the class is first used, each
 * with a private factory that makes fresh instances. clear() empties the prefab pools but leaves
 * the Pool<T> instances alone.
 */
using System;
using System.Collections.Generic;
using GarnoVik.Manager;
using UnityEngine;
using Object = UnityEngine.Object;

public static class PoolSystem
{
	//---- Units pool ----
	public static PrefabPool unitPrefabPool;

	//---- Floating elements pool ----
	public static PrefabPool floatingElementPrefabPool;

	//---- Image floating elements pool ----
	public static PrefabPool imageFloatingElementPrefabPool;

	//---- Critical Damage Floating Number pool ----
	public static PrefabPool criticalDamageFloatingNumberPrefabPool;

	//---- MovableItemLines pool ----
	public static PrefabPool movableItemLinePrefabPool;

	//---- UnitAnimatorSystem prefab pool ----
	public static PrefabPool animSysPrefabPool;

	//---- AudioSource pool ----/
	public static PrefabPool audioSourcePrefabPool;
	
	//---- BuildingCell pool ----
	public static PrefabPool buildingCellPrefabPool;

	//---- BuildingConstructionPoles pool ----
	public static PrefabPool buildingConstructionPolesPrefabPool;

	//---- GUIInventoryActiveItemPrefabPool pool ----
	public static PrefabPool guiInventoryActiveItemPrefabPool;

	//---- guiInventoryItemPrefabPool pool ----
	public static PrefabPool guiInventoryItemPrefabPool;

	//---- guiRouletteInventoryItemPrefabPool pool ----
	public static PrefabPool guiRouletteInventoryItemPrefabPool;

	//---- guiMessagesPrefabPool pool ----
	public static PrefabPool guiMessagesPrefabPool;

	//---- guiChatMessagesPrefabPool pool ----
	public static PrefabPool guiChatMessagesPrefabPool;

	//---- guiGUIShopBuildingPrefabPool pool ----
	public static PrefabPool guiGUIShopBuildingPrefabPool;

	//---- guiGUIShopResourcePrefabPool pool ----
	public static PrefabPool guiGUIShopResourcePrefabPool;

	//---- guiGUIShopBillingPrefabPool pool ----
	public static PrefabPool guiGUIShopBillingPrefabPool;

	//---- guiGUIShopShieldPrefabPool pool ----
	public static PrefabPool guiGUIShopShieldPrefabPool;

	//---- guiGUIChatPosButtonPrefabPool pool ----
	public static PrefabPool guiGUIChatPosButtonPrefabPool;

	//---- Stack of PathEdge ----
	public static Pool<Stack<PathEdge>> stacksPool = new Pool<Stack<PathEdge>>(new StackFactory(), 100, 100);
	
	//---- GoalFollowPathCheckingToAttack ----
	public static Pool<GoalFollowPathCheckingToAttack> GFPathCheckAttackPool = new Pool<GoalFollowPathCheckingToAttack>(new GFPathCheckingToAttackFactory(), 200, 200);
	
	//---- GoalAttackTarget ----
	public static Pool<GoalAttackTarget> GAttackTargetPool = new Pool<GoalAttackTarget>(new GoalAttackTargetFactory(), 200, 200);
	
	/// <summary>
	/// Built at type initialization with its factory; the two counts (200, 200) go straight to
	/// Pool's constructor.
	/// </summary>
	public static Pool<GoalMoveCloseToTarget>  GMoveCloseToTargetPool = new Pool<GoalMoveCloseToTarget>(new GoalMoveCloseToTargetPoolFactory(), 200, 200);
	
	/// <summary>
	/// Same pattern, with counts 300 and 300.
	/// </summary>
	public static Pool<GoalWait>  GoalWaitPool = new Pool<GoalWait>(new GoalWaitPoolFactory(), 300, 300);
	
	//---- UnitAnimatorSystem ----
	public static Pool<UnitAnimatorSystem> unitAnimSysPool = new Pool<UnitAnimatorSystem>(new UnitAnimatorSystemFactory(), 300, 300);
	
	//---- SteeringBehavior ----
	public static Pool<SteeringBehavior2> steeringBehPool = new Pool<SteeringBehavior2>(new SteeringBehaviorFactory(), 300, 300);

	//---- Prefab pool dictionairy coontaining all the PrefabPools by name ----/
	private static IDictionary<string,PrefabPool> prefabPools = new Dictionary<string,PrefabPool>();

	/// <summary>
	/// Only names registered through initPrefabPool resolve; an unknown name makes the dictionary
	/// indexer throw KeyNotFoundException, and the named fields such as unitPrefabPool are not
	/// reachable here.
	/// </summary>
	public static PrefabPool getPool(string poolRefName)
	{
		return prefabPools[poolRefName];
	}

	/// <summary>
	/// Hands gameObj back to the named pool; same lookup rule as getPool, so free must use the name
	/// the object was taken from.
	/// </summary>
	public static void free (string poolRefName, GameObject gameObj)
	{
		prefabPools[poolRefName].free(gameObj);	
	}

	/// <summary>
	/// Looks up the pool by name and returns its next object; throws if the name was never
	/// registered.
	/// </summary>
	public static GameObject newObject(string poolRefName)
	{
		return prefabPools[poolRefName].newObject();
	}
	
	/// <summary>
	/// Lets a caller check the named pool before newObject; it also throws on an unregistered name.
	/// </summary>
	public static bool hasAvaliableObjects (string poolRefName)
	{
		return prefabPools[poolRefName].hasAvaliableObjects();
	}

	/// <summary>
	/// Arguments are reordered for createPrefabPool, with max before start count. With no null
	/// check, each call replaces unitPrefabPool with a new pool and drops the reference to the old
	/// one.
	/// </summary>
	public static void initUnitPrefabPool(GameObject refPrefab, Transform container, int maxSize, int numStartsObjects)
	{
		unitPrefabPool = createPrefabPool(refPrefab, maxSize, numStartsObjects, container);
	}

	/// <summary>
	/// Parameters take the start count before the maximum, and the call swaps them into
	/// createPrefabPool's order, so initPrefabPool(name, p, c, 2, 10) gives a pool with max 10 and
	/// 2 start objects. A name already present is ignored, keeping the first prefab and container.
	/// </summary>
	public static void initPrefabPool(string poolRefName, GameObject refPrefab, Transform container,int numStartObjs, int maxObjs)
	{
		if(!prefabPools.ContainsKey(poolRefName))
		{
			PrefabPool pool = createPrefabPool(refPrefab,maxObjs,numStartObjs,container);
			prefabPools.Add(poolRefName, pool);
		}
	}

	/// <summary>
	/// Built with max 5 and no start objects, then passed to LoadPoolsAsync with 5 and 2; with no
	/// null check, each call makes and passes a new pool.
	/// </summary>
	public static void initFloatingElementPrefabPool(GameObject refPrefab, Transform container)
	{
		floatingElementPrefabPool = createPrefabPool(refPrefab, 5, 0, container);

		Singleton<LoadPoolsAsync>.Instance.addPool(floatingElementPrefabPool,5, 2);
	}
	
	/// <summary>
	/// Same sizes and LoadPoolsAsync counts as the floating element pool.
	/// </summary>
	public static void initImageFloatingElementPrefabPool(GameObject refPrefab, Transform container)
	{
		imageFloatingElementPrefabPool = createPrefabPool(refPrefab, 5, 0, container);

		Singleton<LoadPoolsAsync>.Instance.addPool(imageFloatingElementPrefabPool,5, 2);

	}

	/// <summary>
	/// Max 10 and no start objects, and unlike its neighbours it is not passed to LoadPoolsAsync.
	/// </summary>
	public static void initCriticalDamageFloatingNumberPrefabPool(GameObject refPrefab, Transform container)
	{
		criticalDamageFloatingNumberPrefabPool = createPrefabPool(refPrefab, 10, 0, container);
	}

	/// <summary>
	/// Max 20 and no start objects; passed to LoadPoolsAsync with 5 and 1.
	/// </summary>
	public static void initMovableItemLinesPrefabPool(GameObject refPrefab, Transform container)
	{
		movableItemLinePrefabPool = createPrefabPool(refPrefab, 20, 0, container);
		Singleton<LoadPoolsAsync>.Instance.addPool(movableItemLinePrefabPool,5,1);
	}

	/// <summary>
	/// Max 20 and no start objects; LoadPoolsAsync counts 5 and 0.
	/// </summary>
	public static void initAnimSysPool(GameObject refPrefab, Transform container)
	{
		animSysPrefabPool = createPrefabPool(refPrefab, 20, 0, container);
		Singleton<LoadPoolsAsync>.Instance.addPool(animSysPrefabPool,5,0);
	}

	/// <summary>
	/// Largest of these pools: max 80, no start objects, LoadPoolsAsync counts 40 and 5.
	/// </summary>
	public static void initAudioSourcePrefabPool(GameObject refPrefab, Transform container)
	{
		audioSourcePrefabPool = createPrefabPool(refPrefab, 80, 0, container);
		Singleton<LoadPoolsAsync>.Instance.addPool(audioSourcePrefabPool,40,5);
	}

	/// <summary>
	/// Max 25 and no start objects; LoadPoolsAsync counts 16 and 1.
	/// </summary>
	public static void initBuildingCellPrefabPool(GameObject refPrefab, Transform container)
	{
		buildingCellPrefabPool = createPrefabPool(refPrefab, 25, 0, container);
		Singleton<LoadPoolsAsync>.Instance.addPool(buildingCellPrefabPool,16,1);
	}

	/// <summary>
	/// Max 16 and no start objects; LoadPoolsAsync counts 8 and 1.
	/// </summary>
	public static void initBuildingConstructionPolesPrefabPool(GameObject refPrefab, Transform container)
	{
		buildingConstructionPolesPrefabPool = createPrefabPool(refPrefab, 16, 0, container);
		Singleton<LoadPoolsAsync>.Instance.addPool(buildingConstructionPolesPrefabPool,8,1);

	}

	public static void initGUIInventoryActiveItemPrefabPool(GameObject refPrefab, Transform container)
	{
		// The null check makes a later call keep the first pool and ignore its prefab and
		// container. Max 200 with 50 start objects, one of three pools here with a fixed start
		// count of 50.
		if (guiInventoryActiveItemPrefabPool==null)
			guiInventoryActiveItemPrefabPool = createPrefabPool(refPrefab, 200, 50, container);
	}

	/// <summary>
	/// Same guard and sizes as the active item pool.
	/// </summary>
	public static void initGUIInventoryItemPrefabPool(GameObject refPrefab, Transform container)
	{
		if (guiInventoryItemPrefabPool==null)
			guiInventoryItemPrefabPool = createPrefabPool(refPrefab, 200, 50, container);
	}

	/// <summary>
	/// Same guard and sizes again: max 200, 50 start objects.
	/// </summary>
	public static void initGUIRouletteInventoryItemPrefabPool(GameObject refPrefab, Transform container)
	{
		if (guiRouletteInventoryItemPrefabPool==null)
			guiRouletteInventoryItemPrefabPool = createPrefabPool(refPrefab, 200, 50, container);
	}

	/// <summary>
	/// Guarded; max 20, no start objects, not passed to LoadPoolsAsync.
	/// </summary>
	public static void initGUIMessagesPrefabPool(GameObject refPrefab, Transform container)
	{
		if (guiMessagesPrefabPool == null)
			guiMessagesPrefabPool = createPrefabPool(refPrefab, 20, 0, container);
	}

	/// <summary>
	/// Guarded; max 200 but no start objects.
	/// </summary>
	public static void initGUIChatMessagesPrefabPool(GameObject refPrefab, Transform container)
	{
		if (guiChatMessagesPrefabPool == null)
			guiChatMessagesPrefabPool = createPrefabPool(refPrefab, 200, 0, container);
	}

	public static void initGUIShopBuildingPrefabPool(GameObject refPrefab, Transform container)
	{
		// The addPool call sits inside the guard, so LoadPoolsAsync receives this pool only once,
		// with counts 10 and 4.
		if (guiGUIShopBuildingPrefabPool == null)
		{
			guiGUIShopBuildingPrefabPool = createPrefabPool(refPrefab, 20, 0, container);
			Singleton<LoadPoolsAsync>.Instance.addPool(guiGUIShopBuildingPrefabPool,10,4);
		}
	}

	/// <summary>
	/// Same guard, sizes and LoadPoolsAsync counts as the shop building pool.
	/// </summary>
	public static void initGUIShopResourcePrefabPool(GameObject refPrefab, Transform container)
	{
		if (guiGUIShopResourcePrefabPool == null)
		{
			guiGUIShopResourcePrefabPool = createPrefabPool(refPrefab, 20, 0, container);
			Singleton<LoadPoolsAsync>.Instance.addPool(guiGUIShopResourcePrefabPool,10,4);
		}
	}	

	/// <summary>
	/// Also max 20 with LoadPoolsAsync counts 10 and 4.
	/// </summary>
	public static void initGUIShopBillingPrefabPool(GameObject refPrefab, Transform container)
	{
		if (guiGUIShopBillingPrefabPool == null)
		{
			guiGUIShopBillingPrefabPool = createPrefabPool(refPrefab, 20, 0, container);
			Singleton<LoadPoolsAsync>.Instance.addPool(guiGUIShopBillingPrefabPool,10,4);
		}
	}	

	/// <summary>
	/// Half the other shop pools' max (10) and first count (5); the second count stays 4.
	/// </summary>
	public static void initGUIShopShieldPrefabPool(GameObject refPrefab, Transform container)
	{
		if (guiGUIShopShieldPrefabPool == null)
		{
			guiGUIShopShieldPrefabPool = createPrefabPool(refPrefab, 10, 0, container);
			Singleton<LoadPoolsAsync>.Instance.addPool(guiGUIShopShieldPrefabPool,5,4);
		}
	}

	public static void initGUIChatPosButtonPrefabPool(GameObject refPrefab, Transform container)
	{
		// Both max and start count are passed to PrefabPool as 0.
		if (guiGUIChatPosButtonPrefabPool == null)
			guiGUIChatPosButtonPrefabPool = createPrefabPool(refPrefab, 0, 0, container);
	}

	/// <summary>
	/// Single construction point for every prefab pool; its argument order is maxSize,
	/// numStartObjects, container, which the callers above reorder into.
	/// </summary>
	private static PrefabPool createPrefabPool(GameObject refPrefab, int maxSize, int numStartObjects, Transform container)
	{
		return new PrefabPool (refPrefab, maxSize, numStartObjects, container);
	}

	/// <summary>
	/// Clears each named pool that has been created. The fields are not reset to null, so a later
	/// guarded init call such as initGUIMessagesPrefabPool keeps the cleared pool instead of
	/// building one from its new prefab.
	/// </summary>
	public static void clear()
	{
		if (unitPrefabPool != null)
			unitPrefabPool.clear();
		if (floatingElementPrefabPool != null)
			floatingElementPrefabPool.clear();
		if (imageFloatingElementPrefabPool != null)
			imageFloatingElementPrefabPool.clear();
		if (criticalDamageFloatingNumberPrefabPool != null)
			criticalDamageFloatingNumberPrefabPool.clear();
		if (movableItemLinePrefabPool != null)
			movableItemLinePrefabPool.clear();
		if (animSysPrefabPool != null)
			animSysPrefabPool.clear();
		if (audioSourcePrefabPool != null)
			audioSourcePrefabPool.clear();
		if (buildingCellPrefabPool != null)
			buildingCellPrefabPool.clear();
		if (buildingConstructionPolesPrefabPool != null)
			buildingConstructionPolesPrefabPool.clear();
		if (guiGUIChatPosButtonPrefabPool != null)
			guiGUIChatPosButtonPrefabPool.clear();
		if (guiInventoryActiveItemPrefabPool != null)
			guiInventoryActiveItemPrefabPool.clear();
		if (guiInventoryItemPrefabPool != null)
			guiInventoryItemPrefabPool.clear();
		if (guiRouletteInventoryItemPrefabPool != null)
			guiRouletteInventoryItemPrefabPool.clear();
		if (guiMessagesPrefabPool != null)
			guiMessagesPrefabPool.clear();
		if (guiGUIShopBuildingPrefabPool != null)
			guiGUIShopBuildingPrefabPool.clear();
		if (guiGUIShopResourcePrefabPool != null)
			guiGUIShopResourcePrefabPool.clear();
		if (guiGUIShopBillingPrefabPool != null)
			guiGUIShopBillingPrefabPool.clear();
		if (guiGUIShopShieldPrefabPool != null)
			guiGUIShopShieldPrefabPool.clear();
		if (guiChatMessagesPrefabPool != null)
			guiChatMessagesPrefabPool.clear();

		// Dictionary pools are cleared and then their names removed, so initPrefabPool can
		// register the same names again; the Pool<T> fields are left untouched.
		if (prefabPools != null)
		{
			foreach (PrefabPool prefabPool in prefabPools.Values)
				prefabPool.clear();
			
			prefabPools.Clear();
		}
	}
		
	//---- StackFactory ----
	private class StackFactory: Pool<Stack<PathEdge> >.PoolObjectFactory<Stack<PathEdge> >
	{
		/// <summary>
		/// A new empty stack per call.
		/// </summary>
		public Stack<PathEdge> createObject()
		{
			return new Stack<PathEdge>();
		}
	}
	//---- GFPathCheckingToAttackFactory ----
	private class GFPathCheckingToAttackFactory: Pool<GoalFollowPathCheckingToAttack>.PoolObjectFactory<GoalFollowPathCheckingToAttack >
	{
		public  GoalFollowPathCheckingToAttack  createObject()
		{
			return new GoalFollowPathCheckingToAttack();
		}
	}
	//---- GoalAttackTargetFactory ----
	private class GoalAttackTargetFactory: Pool<GoalAttackTarget>.PoolObjectFactory<GoalAttackTarget >
	{
		public  GoalAttackTarget  createObject()
		{
			return new GoalAttackTarget();
		}
	}
	//---- UnitAnimatorSystemFactory ----
	private class UnitAnimatorSystemFactory: Pool<UnitAnimatorSystem>.PoolObjectFactory<UnitAnimatorSystem >
	{
		public  UnitAnimatorSystem  createObject()
		{
			// Built with a null constructor argument.
			return new UnitAnimatorSystem(null);
		}
	}
	//---- SteeringBehaviorFactory ----
	private class SteeringBehaviorFactory: Pool<SteeringBehavior2>.PoolObjectFactory<SteeringBehavior2 >
	{
		public  SteeringBehavior2  createObject()
		{
			// Also built with a null constructor argument.
			return new SteeringBehavior2(null);
		}
	}

	//---- GoalMoveCloseToTargetPoolFactory ----
	private class GoalMoveCloseToTargetPoolFactory: Pool<GoalMoveCloseToTarget>.PoolObjectFactory<GoalMoveCloseToTarget >
	{
		public  GoalMoveCloseToTarget  createObject()
		{
			return new GoalMoveCloseToTarget();
		}
	}

	//---- GoalWaitPoolFactory ----
	private class GoalWaitPoolFactory: Pool<GoalWait>.PoolObjectFactory<GoalWait >
	{
		public  GoalWait  createObject()
		{
			return new GoalWait();
		}
	}

	public class GameObjectFactory : Pool<Object>.PoolObjectFactory<Object>
	{
		public Object createObject()
		{
			// Each call creates a new GameObject named PoolGameObject in the active scene and
			// returns it typed as UnityEngine.Object.
			return new GameObject("PoolGameObject");
		}
	}
}
