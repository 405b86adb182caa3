/*
 * Declares a skill's lifecycle calls. The default initializer sets the name tag to the
 * implementing class's runtime type name and reports success.
 */
using UnityEngine;
namespace IHandlers
{
    public interface ISkill
    {
        string ISkillNameTag { get; set; }
        bool ISkillInitialize(GameObject sender)
        {
            ISkillNameTag = this.GetType().Name;
            return true;
        }
        void ISkillPlay();
        void ISkillInterrupt();
        void ISkillEnd();
        bool ISkillBool();

    }
}
