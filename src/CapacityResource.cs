/*
 * An integer amount bounded by zero and maxCapacity. take and add clamp to those bounds instead of
 * failing, and canTake and canAdd let callers check first. setCapacity is not clamped.
 */
using UnityEngine;
using System;

[Serializable]
public class CapacityResource {
	private int capacity;
	private int maxCapacity;
	public CapacityResource(int maxCapacity){
		this.maxCapacity=maxCapacity;
	}
	public int getCapacity(){
		return capacity;
	}
	public void setCapacity(int cap){
		capacity=cap;
	}
	public void clear(){
		capacity=0;
	}
	public int getMaxCapacity(){
		return maxCapacity;
	}
	public void setMaxCapacity(int newMaxCapacity){
		maxCapacity=newMaxCapacity;
	}
	public bool isFull(){
		return capacity==maxCapacity;
	}
	
	public bool canTake(int capTaken){
		return (capacity >= capTaken);
	}
	public void take(int capTaken){
		capacity-=capTaken;
		if(capacity<=0){
			capacity=0;
		}
	}
	
	
	public bool canAdd(int capAdded){
		return (capacity+capAdded<=maxCapacity);
	}
	/// <summary>
	/// For example, capacity 8 and max 10 with add(5) gives 13, which is clamped to 10. canAdd(5)
	/// would have returned false.
	/// </summary>
	public void add(int capAdded){
		capacity+=capAdded;
		if(capacity>=maxCapacity){
			capacity=maxCapacity;
		}
	}
}
