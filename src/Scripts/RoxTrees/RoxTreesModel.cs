/*
 * Tracks, per tree id, when rox were last collected, and persists that map as one string. The
 * constructor loads the stored string. TreeHasRox reports whether a tree can be harvested today
 * and registers ids it has not seen. TreeCollected stamps the current time and writes the whole
 * map back through PersistanceSystem.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class RoxTreesModel
{
    Dictionary<int, RoxTreeData> _roxTrees;

    public RoxTreesModel()
    {
        Deserialize(PersistanceSystem.GetValueFor(PersistanceKey.ROX_TREES_MODEL));
    }

    public void Save()
    {
        Serialize();
    }

    public bool TreeHasRox(int id)
    {
        var roxAvailable = true;
        if (_roxTrees.ContainsKey(id))
        {
            // Availability resets at midnight: a tree collected yesterday at 23:59 is available
            // again from 00:00 today, while one collected at 08:00 today is not.
            roxAvailable = _roxTrees[id].lastCollected < DateTime.Today;
        }
        else
        {
            // A new id gets the default DateTime, which is earlier than any day, so it reports
            // rox; the entry is only saved when a later TreeCollected serializes the map.
            _roxTrees.Add(id, new RoxTreeData(id, new DateTime()));
        }

        return roxAvailable;
    }

    public void TreeCollected(int id)
    {
        //record that a tree has been collected
        var td = _roxTrees[id];
        // Throws KeyNotFoundException for an id that was neither loaded nor passed through
        // TreeHasRox first.
        td.lastCollected = DateTime.Now;
        _roxTrees[id] = td;
        //persist the data
        PersistanceSystem.PersistData(PersistanceKey.ROX_TREES_MODEL,Serialize());
    }
    
    private void Deserialize(string data)
    {
        if (!String.IsNullOrEmpty(data))
        {
            _roxTrees = new Dictionary<int, RoxTreeData>();
            // Expects the format Serialize writes, e.g. "3#<date>,7#<date>"; a malformed entry
            // makes int.Parse or DateTime.Parse throw.
            var trees = data.Split(',');
            foreach (var t in trees)
            {
                var fields = t.Split('#');
                var trd = new RoxTreeData(int.Parse(fields[0]), DateTime.Parse(fields[1]));
                trd.id = int.Parse(fields[0]);
                _roxTrees.Add(trd.id, trd);
            }
        }
        else
        {
            _roxTrees = new Dictionary<int, RoxTreeData>();
        }
    }
    
    private string Serialize()
    {
        var sb = new StringBuilder();
        foreach (var tree in _roxTrees.Values)
        {
            sb.Append(tree.id.ToString());
            sb.Append('#');
            sb.Append(tree.lastCollected.ToString());
            sb.Append(',');
        }
        // Drops the trailing comma so two trees give "3#<date>,7#<date>"; with no trees the result
        // is an empty string, which Deserialize turns back into an empty map.
        if (sb.Length > 0)
        {
            sb.Remove(sb.Length - 1, 1);
        }
        return sb.ToString();
    }
}
