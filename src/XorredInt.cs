using System;

/// <summary>
/// Used to scramble an int. You use it as a normal int.
/// </summary>
public class XorredInt
   {
   private static readonly Random random = new Random();
   private int obfuscated;
   private int key;

   public XorredInt( int initialValue = 0 )
      {
      Value = initialValue;
      }

   public int Value
      {
      get
         {
         // XOR is its own inverse, so applying the key again gives back the value.
         return obfuscated ^ key;
         }
      set
         {
         // Every write draws a new key, so the stored bits change even when the same value is
         // written again.
         key = random.Next( 0, int.MaxValue );
         obfuscated = value ^ key;
         }
      }
   }
