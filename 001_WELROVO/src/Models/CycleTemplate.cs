/*
 * A named set of cycles; the two-argument constructor keeps the given list itself, so later
 * changes to that list show in Cycles.
 */
using WELROVO.Data;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows;
using System.Xml.Schema;

namespace WELROVO.Models
{
    public class CycleTemplate
    {

        public string Name
        {
            get;
            set;
        }

        public List<Cycle> Cycles
        {
            get;
            set;
        }

        public CycleTemplate()
        {
            Name = "Default Constructor";
            Cycles = new List<Cycle>();
        }

        public CycleTemplate(string name, List<Cycle> tests)
        {
            Name = name;
            Cycles = tests;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Returns a new list of cycle names in Cycles order, with duplicates kept.
        /// </summary>
        public List<string> TestsNames()
        {
            List<string> names = new List<string>();
            foreach (Cycle cycle in Cycles)
            {
                names.Add(cycle.Name);
            }
            return names;
        }

    }
}
