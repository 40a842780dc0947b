/*
 * Registers three pools of floating-element prefabs under one container: plain text,
 * critical-damage text and image. createDamFloatNumber takes an object from the pool that matches
 * the requested type and initialises it with the given info.
 */
using UnityEngine;

public class FloatingElementFactory
{
	private Transform container;

	public FloatingElementFactory(Transform container)
	{
		this.container = container;
		PoolSystem.initFloatingElementPrefabPool(Resources.Load<GameObject>("gui/floating_elements/StandardFloatingElement"), container);

		PoolSystem.initImageFloatingElementPrefabPool(Resources.Load<GameObject>("gui/floating_elements/ImageFloatingElement"), container);

		PoolSystem.initCriticalDamageFloatingNumberPrefabPool(Resources.Load<GameObject>("gui/floating_elements/CriticalDamageFloatingNumber"), container);
	}

	/// <summary>
	/// The pool is picked by FEI.type. The whole info object goes to init after the object has been
	/// fetched.
	/// </summary>
	public FloatingElement createDamFloatNumber(FloatingElementInfo FEI)
	{
		GameObject objFloatingNumber = null;
        switch(FEI.type)
        {
            case FloatingElementType.TEXT:
                objFloatingNumber = PoolSystem.floatingElementPrefabPool.newObject();
                break;
            case FloatingElementType.CRITICAL_TEXT:
                objFloatingNumber = PoolSystem.criticalDamageFloatingNumberPrefabPool.newObject();
                break;
            case FloatingElementType.IMAGE:
                objFloatingNumber = PoolSystem.imageFloatingElementPrefabPool.newObject();
                break;
        }

		FloatingElement itemNumber = objFloatingNumber.GetComponent<FloatingElement>();
		itemNumber.init(FEI);	
		return itemNumber;
	}
}
