/*
 * Holds a tutorial target's name, element kind, optional flag and list of Skill values; the
 * constructor stores the given list reference without copying it.
 */
using System.Collections.Generic;
using App.Rendering;
using EvvaBex;

namespace App.Rendering
{
	internal class TutorialTarget
	{
		public string Name;

		public ElementType ElementKind;

		public bool IsOptional;

		public List<Skill> Elements;

		public TutorialTarget(string name, ElementType elementKind, bool isOptional, List<Skill> elements)
		{
			Name = name;
			ElementKind = elementKind;
			IsOptional = isOptional;
			Elements = elements;
		}
	}
}
