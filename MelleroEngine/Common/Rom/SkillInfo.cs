/*
 * Refers to one skill by its Guid; holds nothing else.
 */
using System;

namespace Mellero.Common.Rom
{
    public class SkillInfo
    {
        public Guid skill;
    }
}
