/*
 * Keeps an int XORed with a random key, which is drawn again on every assignment.
 */
using System;
using UnityEngine;

public class ObscuredInt
{
    public ObscuredInt(int value = 0)
    {
        Value = value;
    }

    public int Value
    {
        get 
        {
            return hiddenValue ^ currentCryptoKey;
        }
        
        set
        {
            currentCryptoKey = UnityEngine.Random.Range(0, int.MaxValue);
            hiddenValue = value ^ currentCryptoKey;
        }
    }
    
    private int hiddenValue;
    private int currentCryptoKey;
}
