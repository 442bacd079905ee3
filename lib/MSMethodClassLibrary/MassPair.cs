using System;
using System.Collections.Generic;

namespace MSMethodClassLibrary
{
    /// <summary>
    /// A trace: parent and product mass for MRM, the mass alone for SIR (ProductMass -1).
    /// -1 means unset.
    /// </summary>
    public struct MassPair
    {
        public MassPair(float parentMass, float productMass) : this()
        {
            ParentMass = parentMass;
            ProductMass = productMass;
        }

        public float ParentMass { get; set; }

        public float ProductMass { get; set; }

        /// <summary>True when list holds a pair whose masses are each within tolerance of pair's.</summary>
        public static bool Contains(List<MassPair> list, MassPair pair, float tolerance)
        {
            return list.Exists(m => Math.Abs(m.ParentMass - pair.ParentMass) <= tolerance &&
                                    Math.Abs(m.ProductMass - pair.ProductMass) <= tolerance);
        }

        /// <summary>
        /// True when both lists hold pairs and every pair of wanted is found exactly in available
        /// (a quan compound's traces against a function's channels).
        /// </summary>
        public static bool Compare(List<MassPair> wanted, List<MassPair> available)
        {
            return wanted.Count > 0 && available.Count > 0 && wanted.TrueForAll(m => Contains(available, m, 0));
        }

        /// <summary>"274 &gt; 135" for MRM, "274" for SIR.</summary>
        public override string ToString()
        {
            return ProductMass < 0 ? ParentMass.ToString() : ParentMass + " > " + ProductMass;
        }
    }
}
