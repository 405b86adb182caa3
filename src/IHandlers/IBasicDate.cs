/*
 * Declares a paired float health getter and setter for implementers.
 */
using UnityEngine;

namespace IHandlers
{
    public interface IBasicDate
    {
        float getHealth();
        void setHealth(float health);
    }
}
