/*
 * Wraps one value of type T in a public data field.
 */
using UnityEngine;

namespace TheStrive.DataClasses
{
   public static class SerializableDictionary
   {
     public class Storage<T>
     {
     	public T data;
     }
   }
}
