using System;
using System.Collections.Generic;
using MassSpectrometerClassLibrary;

namespace MSMethodClassLibrary
{
    /// <summary>
    /// An acquisition experiment: functions numbered from 1.
    /// </summary>
    public class AcquisitionExperiment
    {
        protected readonly List<AcquisitionFunction> functions = new List<AcquisitionFunction>();

        public uint GetFunctionCount()
        {
            return (uint)functions.Count;
        }

        /// <summary>Function n (from 1), the same instance each time; null when there is none.</summary>
        public AcquisitionFunction GetFunction(uint n)
        {
            return n >= 1 && n <= functions.Count ? functions[(int)n - 1] : null;
        }
    }

    /// <summary>
    /// An MS method read from a method file (*.exp), made for a source instrument and converted to
    /// a target instrument: when the two differ, the method must fit the target's limits.
    /// </summary>
    public class MSMethod : AcquisitionExperiment, IDisposable
    {
        /// <summary>The most acquisition traces a compound may have per ion mode.</summary>
        public const int MAX_IONS = 5;

        private readonly MSInstrument source;
        private readonly MSInstrument target;

        /// <summary>source may be null (unknown); target null means no conversion.</summary>
        public MSMethod(MSInstrument source, MSInstrument target)
        {
            this.source = source;
            this.target = target;
        }

        /// <summary>Why the last LoadMethodFile failed; "" after a success.</summary>
        public string StatusReport { get; private set; } = "";

        /// <summary>
        /// Reads the file: a [Function] section per function (Type, IonMode, Polarity, StartTime),
        /// each followed by a [Channel] section per channel (Name, Formula, Comment, SirMass,
        /// SirMass2, ConeVoltage, CollisionEnergy). False, with StatusReport set, on any error.
        /// </summary>
        public bool LoadMethodFile(string path)
        {
            functions.Clear();
            StatusReport = "";
            try
            {
                foreach (MethodFileSection section in MethodFileSection.Read(path))
                {
                    if (section.Name.Equals("Function", StringComparison.OrdinalIgnoreCase))
                        functions.Add(new AcquisitionFunction(section));
                    else if (section.Name.Equals("Channel", StringComparison.OrdinalIgnoreCase) && functions.Count > 0)
                        functions[functions.Count - 1].AddChannel(section);
                    else
                        throw section.Fail("unexpected section");
                }
                if (target != null && source != target)
                    ConvertToTarget();
                return true;
            }
            catch (Exception e)
            {
                functions.Clear();
                StatusReport = "Unable to load MS method file " + path + ": " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks that the method runs on the target: no more functions than it allows, and masses,
        /// cone voltages and (MRM) collision energies within its limits.
        /// </summary>
        private void ConvertToTarget()
        {
            InstrumentConfig config = target.Config;
            string where = " for instrument " + target.InstrumentTitle;
            if (functions.Count > config.MaximumAllowedFunctions)
                throw new FormatException(functions.Count + " functions, at most " + config.MaximumAllowedFunctions + " allowed" + where);

            for (int f = 0; f < functions.Count; f++)
            {
                AcquisitionFunction func = functions[f];
                bool mrm = IsMRM(func.FunctionType);
                for (uint c = 0; c < func.GetNumChannels(); c++)
                {
                    string what = null;
                    if (config.MassValue.IsWithinRange(func.GetSirMass(c)) != 0) what = "SirMass " + func.GetSirMass(c);
                    else if (mrm && config.MassValue.IsWithinRange(func.GetSirMass2(c)) != 0) what = "SirMass2 " + func.GetSirMass2(c);
                    else if (config.ConeVoltage.IsWithinRange((int)Math.Round(func.GetConeVoltage(c))) != 0) what = "ConeVoltage " + func.GetConeVoltage(c);
                    else if (mrm && config.CollisionEnergy.IsWithinRange((int)Math.Round(func.GetCollisionEnergy(c))) != 0) what = "CollisionEnergy " + func.GetCollisionEnergy(c);
                    if (what != null)
                        throw new FormatException("function " + (f + 1) + " channel " + (c + 1) + ": " + what + " is out of range" + where);
                }
            }
        }

        /// <summary>The number (from 1) of a function of this method, 0 if it is not one.</summary>
        public int GetFunctionNumber(AcquisitionFunction function)
        {
            return functions.IndexOf(function) + 1;
        }

        public bool IsMRM(MSDefinitions.FunctionType type)
        {
            return type == MSDefinitions.FunctionType.MRM;
        }

        public bool IsSIR(MSDefinitions.FunctionType type)
        {
            return type == MSDefinitions.FunctionType.SIR;
        }

        /// <summary>The channel compound names of all functions in order, blank names only when includeBlanks is set.</summary>
        public List<string> GetCompoundNames(bool includeBlanks)
        {
            List<string> names = new List<string>();
            foreach (AcquisitionFunction func in functions)
                for (uint c = 0; c < func.GetNumChannels(); c++)
                    if (includeBlanks || func.GetCompoundName(c).Length > 0)
                        names.Add(func.GetCompoundName(c));
            return names;
        }

        public void Dispose()
        {
            functions.Clear();
        }
    }
}
