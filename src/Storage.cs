/*
 * Holds a current and a maximum capacity with no checks between them; the current capacity starts
 * at 0.
 */
using UnityEngine;

public class Storage {

    private int _capacity;

    private int _maxCapacity;

    public Storage(int maxCapacity) {
        _maxCapacity = maxCapacity;
    }

    public int getCapacity() {
        return _capacity;
    }

    public void setCapacity(int newCapacity) {
        _capacity = newCapacity;
    }

    public int getMaxCapacity() {
        return _maxCapacity;
    }

    public void setMaxCapacity(int newCapacity) {
        _maxCapacity = newCapacity;
    }
}
