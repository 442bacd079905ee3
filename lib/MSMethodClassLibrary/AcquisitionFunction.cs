/*
 * Holds one function of a method file together with its channels. MSMethod.LoadMethodFile builds
 * it from a [Function] section and calls AddChannel for each [Channel] section that follows it.
 * Callers then read channels by zero-based index. The function-level values are fixed at
 * construction, and after that only a channel's name can change.
 */
using System.Collections.Generic;

namespace MSMethodClassLibrary
{
    /// <summary>
    /// One function of an MS method with its channels (numbered from 0). For MRM, the SIR mass is
    /// the parent and SIR mass 2 the product.
    /// </summary>
    public class AcquisitionFunction
    {
        /// <summary>
        /// Each channel holds its values as read from the file. A missing key gives "" for text and
        /// 0 for numbers, through MethodFileSection.Text and Number.
        /// </summary>
        private class Channel
        {
            public string Name, Formula, Comment;
            public double SirMass, SirMass2, ConeVoltage, CollisionEnergy;
        }

        private readonly List<Channel> channels = new List<Channel>();

        /// <summary>
        /// Choice throws FormatException when Type, IonMode or Polarity is absent or is not an enum
        /// name, and LoadMethodFile then fails as a whole. StartTime is 0 when absent and is
        /// narrowed from double to float.
        /// </summary>
        internal AcquisitionFunction(MethodFileSection section)
        {
            FunctionType = section.Choice<MSDefinitions.FunctionType>("Type");
            FunctionIonMode = section.Choice<MSDefinitions.IonMode>("IonMode");
            FunctionPolarity = section.Choice<MSDefinitions.Polarity>("Polarity");
            FunctionStartTime = (float)section.Number("StartTime");
        }

        /// <summary>
        /// Channels are appended in file order, so a getter's index is the channel's position among
        /// this function's [Channel] sections. A value that is not a number throws FormatException
        /// here.
        /// </summary>
        internal void AddChannel(MethodFileSection section)
        {
            channels.Add(new Channel
            {
                Name = section.Text("Name"),
                Formula = section.Text("Formula"),
                Comment = section.Text("Comment"),
                SirMass = section.Number("SirMass"),
                SirMass2 = section.Number("SirMass2"),
                ConeVoltage = section.Number("ConeVoltage"),
                CollisionEnergy = section.Number("CollisionEnergy")
            });
        }

        public MSDefinitions.FunctionType FunctionType { get; }

        public MSDefinitions.IonMode FunctionIonMode { get; }

        public MSDefinitions.Polarity FunctionPolarity { get; }

        /// <summary>Start time in minutes.</summary>
        public float FunctionStartTime { get; }

        /// <summary>
        /// Every getter indexes the list directly, so a channel index at or above this count throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public uint GetNumChannels()
        {
            return (uint)channels.Count;
        }

        /// <summary>The compound name; "" when the channel has none.</summary>
        public string GetCompoundName(uint channel)
        {
            return channels[(int)channel].Name;
        }

        /// <summary>Renames the channel in memory only.</summary>
        public void SetCompoundName(uint channel, string name)
        {
            // MSMethod.GetCompoundNames reads names through this list, so it reports the new name.
            channels[(int)channel].Name = name;
        }

        /// <summary>A formula, or a mass written as text.</summary>
        public string GetCompoundFormula(uint channel)
        {
            return channels[(int)channel].Formula;
        }

        public string GetCompoundComment(uint channel)
        {
            return channels[(int)channel].Comment;
        }

        public double GetSirMass(uint channel)
        {
            return channels[(int)channel].SirMass;
        }

        /// <summary>
        /// The file's key is read for every function, but MSMethod's target check uses it only for
        /// MRM functions. A channel without the key gives 0.
        /// </summary>
        public double GetSirMass2(uint channel)
        {
            return channels[(int)channel].SirMass2;
        }

        public double GetConeVoltage(uint channel)
        {
            return channels[(int)channel].ConeVoltage;
        }

        public double GetCollisionEnergy(uint channel)
        {
            return channels[(int)channel].CollisionEnergy;
        }
    }
}
