/*
 * Keeps one currency balance in memory, loaded from persistence under the key it is given and
 * saved straight back after every change.
 */
using UnityEngine;

public class CurrencyModel
{
    public int totalCurrency {get; private set;}

    private PersistanceKey _key;

    public CurrencyModel(PersistanceKey key)
    {
        _key = key;
        // int.Parse throws if the stored value is not a whole number.
        totalCurrency = int.Parse(PersistanceSystem.GetValueFor(_key));
    }

    public void AddCurrency(int amount)
    {
        totalCurrency += amount;
        Save();
    }

    public void SpendCurrency(int amount)
    {
        totalCurrency -= amount;
        Save();
    }

    private void Save()
    {
        PersistanceSystem.PersistData(_key, totalCurrency.ToString());
    }

}//end CurrencyModel
