/*
 * Tracks an amount against a maximum capacity. add caps the amount at the maximum and take floors
 * it at 0, but setAmount and setMaxCapacity set values with no check.
 */
using UnityEngine;

[System.Serializable]
public class Collector {

    private int _currentAmount;

    private int _maxCapacity;

    public Collector(int maxCapacity) {
        _maxCapacity = maxCapacity;
        _currentAmount = 0;
    }

    public int getAmount() {
        return _currentAmount;
    }

    public int getRemaining() {
        return _maxCapacity - _currentAmount;
    }

    public void setAmount(int newAmount) {
        _currentAmount = newAmount;
    }

    public void clear() {
        _currentAmount = 0;
    }

    public int getMaxCapacity() {
        return _maxCapacity;
    }

    public void setMaxCapacity(int newMaxCapacity) {
        _maxCapacity = newMaxCapacity;
    }

    /// <summary>
    /// Needs exact equality; add caps at the maximum, so reaching it through add makes this true.
    /// </summary>
    public bool isFull() {        
        return _currentAmount == _maxCapacity;        
    }

    /// <summary>
    /// Checks only that the amount would not go below zero; for example, with 20 held, canTake(30)
    /// is false.
    /// </summary>
    public bool canTake(int amount) { 
        return _currentAmount - amount >= 0;
    }

    public bool canAdd(int amount) {
        return _currentAmount + amount <= getMaxCapacity();
    }
       
    public void take(int amount) {       
        _currentAmount -= amount;   

        if(_currentAmount <= 0) {
            _currentAmount = 0;
        }              
    }  

    /// <summary>
    /// Returns the whole amount and leaves the collector at 0.
    /// </summary>
    public int takeAll() {
        int returned = Mathf.FloorToInt(_currentAmount);
        _currentAmount -= returned;
        return returned;
    }
    
    public void add(int amount) {        
        _currentAmount += amount;

        if(_currentAmount >= _maxCapacity) {
            _currentAmount = _maxCapacity;
        }
    }
}
