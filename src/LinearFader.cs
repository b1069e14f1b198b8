/*
 * Moves a float linearly from its current value to a target over a set duration, advanced once per
 * frame by calling Update.
 */
using UnityEngine;

public class LinearFader
   {
   public LinearFader( float initialValue )
      {
      Value = initialValue;
      }

   public bool Active { get; private set; }
   public float Value { get; private set; }

   float speed, start, end, time;

   public float SetValue( float value, bool force = true )
      {
      // With force false, a fade in progress wins and the new value is ignored.
      if ( force || Active == false )
         {
         Active = false;
         Value = value;
         }
      return Value;
      }

   public void Start( float newValue, float time = 1.0f )
      {
      speed = 1.0f / time;
      start = Value;
      end = newValue;
      this.time = 0.0f;
      Active = true;
      }

   public float Update()
      {
      if ( Active )
         {
         // time is normalized progress from 0 to 1, so with a 2-second fade and 0.5-second frames
         // it advances by 0.25 per Update and finishes after four calls.
         time += Time.deltaTime * speed;
         if ( time >= 1.0f )
            {
            Active = false;
            time = 1.0f;
            }
         Value = start + time * ( end - start );
         }
      return Value;
      }
   }
