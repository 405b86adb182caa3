/*
 * Declares one spawn method that receives a player GameObject.
 */
using UnityEngine;


namespace IHandlers
{
    public interface ISpawner
    {
        void ISpawn(GameObject thePlayer);
    }
}
