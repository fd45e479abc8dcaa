/*
 * Value type pairing a rox tree id with its last collection time.
 */
using System;

public struct RoxTreeData {
    public int id;
    public DateTime lastCollected;
    public RoxTreeData(int id, DateTime lastCollected) {
        this.id = id;
        this.lastCollected = lastCollected;
    }
} 
