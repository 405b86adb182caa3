/*
 * Declares one parameterless initialisation method that implementers must provide.
 */
using UnityEngine;
namespace IHandlers
{
    public interface IInstallation
    {
        void InstallInit();
    }
}
