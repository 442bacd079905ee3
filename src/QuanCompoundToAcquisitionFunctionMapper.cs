using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using CompoundDatabaseClassLibrary;
using UtilityClassLibrary;
using ResourceClassLibrary;
using MSMethodClassLibrary;
using QuantifyClassLibrary;

namespace ImporterClassLibrary 
{
	/// <summary>
	/// Links each compound of a quantification method to the acquisition function that measures it,
	/// keeping a forward map and a reverse map so lookups work in both directions. Both maps are
	/// rebuilt only by CreateMap.
	/// </summary>
	public class QuanCompoundToAcquisitionFunctionMapper
	{
		protected string quanMethodFileName;
		private CQuanMethod quanMethod;

        public CQuanMethod QuanMethodExperiment
        {
            get { return quanMethod; }
        }

		protected MSMethod msMethod;

        public MSMethod MSMethodExperiment
        {
            get { return msMethod; }
        }

		protected CompoundDatabase.TransMode transMode;

		/// <summary>
		/// Used both to find and to split MRM traces, so it must match the text in the method
		/// exactly, spaces included. For example "274 &gt; 135" splits, while "274&gt;135" does not
		/// contain it.
		/// </summary>
		public static string TRACE_SEPERATOR = " > ";
		/// <summary>
		/// Each compound maps to one function, but a function can hold several compounds, which is
		/// why the reverse map stores a list.
		/// </summary>
		private Dictionary<CQuanMethod.CQuanCompound, AcquisitionFunction> mapQuanToAcq = new Dictionary<CQuanMethod.CQuanCompound,AcquisitionFunction>();
		private Dictionary<AcquisitionFunction,List<CQuanMethod.CQuanCompound>> mapAcqToQuans = new Dictionary<AcquisitionFunction,List<CQuanMethod.CQuanCompound>>();

		private Reporter reporter;

        public Reporter Report
        {
            get { return reporter; }
        }

        public Dictionary<CQuanMethod.CQuanCompound, AcquisitionFunction> MapQuanToAcq
        {
            get { return mapQuanToAcq; }
        }

        public Dictionary<AcquisitionFunction, List<CQuanMethod.CQuanCompound>> MapAcqToQuans
        {
            get { return mapAcqToQuans; }
        }

		public QuanCompoundToAcquisitionFunctionMapper( MSMethod msMethod, 
														CQuanMethod quanMethod,
														Reporter reporter,
														CompoundDatabase.TransMode transMode )
			: this ( msMethod, quanMethod, "", "", reporter, transMode )
		{
		}

        protected string msMethodFileName = ""; 

		public QuanCompoundToAcquisitionFunctionMapper( MSMethod			msMethod, 
														CQuanMethod			quanMethod,
														string				msMethodFileName,   
														string				quanMethodFileName,   
														Reporter			reporter,    
														CompoundDatabase.TransMode transMode)
		{
			this.quanMethod = quanMethod;
			this.msMethod = msMethod;
			this.reporter = reporter;
			this.transMode = transMode;
			this.msMethodFileName = msMethodFileName;
			this.quanMethodFileName = quanMethodFileName;
		}

		/// <summary>
		/// Given a Quan Compound, find the associated Acquisition fuction.
		/// </summary>
		/// <param name="quanCompound"></param>
		/// <returns></returns>
		public AcquisitionFunction FindAcquisitionFunctionFromQuanCompound( CQuanMethod.CQuanCompound quanCompound )
		{
			AcquisitionFunction foundAcqFunc = null;
			// Returns null when the compound was never mapped or CreateMap has not run.
			mapQuanToAcq.TryGetValue(quanCompound,out foundAcqFunc);
			return foundAcqFunc;
		}

		/// <summary>
		/// Given an acquisition function, find the matching Quan Compounds
		/// </summary>
		/// <param name="acqFunc"></param>
		/// <returns></returns>
        public List<CQuanMethod.CQuanCompound> FindQuanCompoundsFromAcquisitionFunction(MSMethodClassLibrary.AcquisitionFunction acqFunc)
		{
			List<CQuanMethod.CQuanCompound> foundQuanCompounds = null;
            // Returns null rather than an empty list for a function that has no mapped compounds.
            mapAcqToQuans.TryGetValue(acqFunc, out foundQuanCompounds);
			return foundQuanCompounds;
		}

		/// <summary>
		/// Given an Acquisition Function and an acquisition channel in that function,
		/// find the associated QuanCompound. The Quan Compounds in a method
		/// must contain enough mass trace information for the purpose of
		/// matching them against acquisition functions. Each acquisition function
		/// has a set of channels which contains set of mass spectrometer information
		/// against a compound name. So by traversing the Quan compounds in a method
		/// and using mass spectrometer parameters as reference, we can try and match which
		/// quan compound corresponds with a given acquisition channel.
		/// </summary>
		/// <param name="acqFunc"></param>
		/// <param name="channel"></param>
		/// <returns></returns>
		public CQuanMethod.CQuanCompound FindQuanCompoundFromAcquisitionFunction( AcquisitionFunction acqFunc, 
																				  uint				   channel )
		{
			// Uses -1 as the unset value for both masses. The SIR path also uses -1 to mean no
			// product mass.
			MassPair acqFunctionMassPair = new MassPair(-1,-1);
			// NOTE YOU CANNOT LOOK FOR A COMPOUND NAME DIRECTLY IN AN ACQUISITION FUNCTION
			if ( !ExtractTraceMasses( acqFunc, channel, ref acqFunctionMassPair )  )
			{
				return null;
			}

			QPDebug.WriteLine("Looking for QuanCompound which matches Trace[{0}] - from Acq Function{1} channel{2}", acqFunctionMassPair.ToString(), "ACQFUNC", channel );
			// Only compounds already mapped to this function are searched, so CreateMap must run
			// before this method.
			List<CQuanMethod.CQuanCompound> quanCompounds = FindQuanCompoundsFromAcquisitionFunction(acqFunc);
			if ( quanCompounds == null )
			{
				int funcNumber = msMethod.GetFunctionNumber(acqFunc);
				Report.Output( Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToFindQuanCompounds"),Report.Format( funcNumber ), Report.Format(msMethodFileName));
				return null;
			}
			foreach ( CQuanMethod.CQuanCompound quanCompound in quanCompounds )
			{
				string dbName = quanCompound.Name;
				List<MassPair> massPairs = new List<MassPair>();
				if ( ExtractTraceMasses( quanCompound, ref massPairs ) )
				{
					string massPairsString = StringUtils.Format(massPairs,",");
					QPDebug.WriteLine("This QuanCompound has Trace" + massPairsString );
					// Matches when any of the compound's traces equals the channel trace. The
					// first compound that matches wins.
					if ( MassPair.Contains( massPairs, acqFunctionMassPair, 0 ) )
					{
						return quanCompound;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Stops at the first compound that cannot be mapped and returns false. The maps then hold
		/// only the compounds handled before it, so callers should check the result before using
		/// them.
		/// </summary>
		public bool CreateMap()
		{
			mapQuanToAcq.Clear();
			mapAcqToQuans.Clear();

			int numRecords = quanMethod.NumberOfRecords;

			// Compounds are visited in record order, and that order sets the order of each list in
			// the reverse map.
			for ( int i = 0; i < numRecords; i++ )
			{
				CQuanMethod.CQuanCompound quanCompound = quanMethod[i];
				AcquisitionFunction acqFunc = FindAcquisitionFunctionForQuanCompound(quanCompound);

				if ( acqFunc == null )
				{
					string quanCompoundName = quanCompound.Name;
					List<MassPair> massPairs = new List<MassPair>();
					// Re-extracts the traces only so the error message can show the masses. If
					// extraction fails, the shorter message is used instead.
					if ( ExtractTraceMasses( quanCompound, ref massPairs ) )
					{
						string massPairsString = StringUtils.Format(massPairs,", ");
						Report.Output( Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToMapQuanCompoundWithMassDetails"),
							Report.Format( quanCompoundName), Report.Format(massPairsString), Report.Format(msMethodFileName));
					}
					else
					{
						Report.Output( Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToMapQuanCompound"),
							Report.Format(quanCompoundName), Report.Format(msMethodFileName));
					}
					return false;
				}
				StoreInMap( quanCompound, acqFunc );
			}
			return true;
		}

		private void StoreInMap( CQuanMethod.CQuanCompound quanCompound, AcquisitionFunction acqFunc )
		{
			// Dictionary.Add throws on a duplicate key. This is safe only because both maps are
			// cleared at the start of CreateMap and each compound record is visited once.
			mapQuanToAcq.Add( quanCompound, acqFunc );
			if ( ! mapAcqToQuans.ContainsKey(acqFunc) )
			{
                List<CQuanMethod.CQuanCompound> quanCompounds = new List<CQuanMethod.CQuanCompound>();
				quanCompounds.Add(quanCompound);
				mapAcqToQuans.Add( acqFunc, quanCompounds );
			}
			else
			{
				List<CQuanMethod.CQuanCompound> quanCompounds = mapAcqToQuans[ acqFunc ];
				quanCompounds.Add( quanCompound );
				// The list is a reference type and is already changed in place, so this assignment
				// changes nothing.
				mapAcqToQuans[ acqFunc ] = quanCompounds;
			}
		}

		/// <summary>
		/// Use information in the quanCompound to determine the Acquisition function which corresponds to it.
		/// The acquisitionFunction number is inside a quanCompound, but sometimes it is zero.
		/// When it is zero we have to use the name from the quanCompound rather than the rawAcqFunctionNumber
		/// to match with the mass spec.
		/// </summary>
		/// <param name="quanCompound"></param>
		/// <returns></returns>
		private MSMethodClassLibrary.AcquisitionFunction FindAcquisitionFunctionForQuanCompound(CQuanMethod.CQuanCompound quanCompound)
		{
			// A value of 0 means the compound has no stored function number. Any other value is
			// used directly as a 1-based function number.
			uint acqFunctionIndex = (uint) quanCompound.RawAcquisitionFunction;
			if ( acqFunctionIndex == 0 )
			{
				return FindAcquisitionFunctionForQuanCompoundFunctionZero( quanCompound );
			}
			else
			{
				// No mass check is made on this path. Whatever the method returns for that number
				// is used, and null leads CreateMap to report failure.
				return msMethod.GetFunction(acqFunctionIndex);
			}
		}

		/// <summary>
		/// We have to search for the acquisition function for this compound given the name. This is because a compound
		/// with ACQ FUNC = 0 means it originally came from a pre 1.6 quan method so you have to work out what ACQFUNC
		/// is bye matching the compound to the mass spectrometer directly.
		/// </summary>
		/// <param name="quanCompound"></param>
		/// <returns></returns>
		private AcquisitionFunction FindAcquisitionFunctionForQuanCompoundFunctionZero( CQuanMethod.CQuanCompound quanCompound )
		{
			// get the mass pairs for this QuanCompound
			List<MassPair> massPairs = new List<MassPair>();
			// A compound with no traces that can be parsed cannot be matched at all.
			if ( ! ExtractTraceMasses( quanCompound, ref massPairs ) )
			{
				return null; // cannot find.
			}

			string quanCompoundName = quanCompound.Name;
			// go through each acquisition func in the experiment
			uint acqFuncCount = msMethod.GetFunctionCount();
			// Function numbers are 1-based, so the loop runs up to and including the count.
			for ( uint acqFuncIdx = 1; acqFuncIdx <= acqFuncCount; acqFuncIdx++ )
			{
				AcquisitionFunction acqFunc = msMethod.GetFunction(acqFuncIdx);
				List<MassPair> compoundMassPairs = new List<MassPair>();
				// The first function that cannot be read ends this first pass, and the search
				// moves on to the second pass.
				if ( ! ExtractTraceMasses( acqFunc, acqFuncIdx, quanCompoundName, ref compoundMassPairs ) )
				{
					// cannot find the names matching. Possibly because the user has changed names in the QuanCompound
                    // or on the mass spectrometer.
                    break;
                }

				// Name matching only picks which channels to compare. The function is accepted
				// only when its mass pairs match the compound's, as MassPair.Compare judges.
				if ( MassPair.Compare( massPairs, compoundMassPairs ) )
				{
					return acqFunc;
				}
			}

            // Second Pass: we don't trust the names of the compound rather we use the raw trace
            // gradient and startime. This has to occur because Quant compound names and
            // mass spec name may not match if they were changed after the original quan method
            // was created.
			for ( uint acqFuncIdx = 1; acqFuncIdx <= acqFuncCount; acqFuncIdx++ )
			{
				AcquisitionFunction acqFunc = msMethod.GetFunction(acqFuncIdx);
				List<MassPair> compoundMassPairs = new List<MassPair>();
				// As in the first pass, a function that cannot be read ends the search.
				if ( ! ExtractTraceMasses( acqFunc, acqFuncIdx, quanCompound.RetentionTime, ref compoundMassPairs ) )
				{
                    break;
				}

				if ( MassPair.Compare( massPairs, compoundMassPairs ) )
				{
					return acqFunc;
				}
			}
			return null;
		}

		private bool ExtractTraceMasses( AcquisitionFunction	acqFunc, 
										 uint					funcNumber,
										 string					quanCompoundName,
										 ref List<MassPair>     msMassPairs )
		{
			// mass spec does not have any acq func or masses overridden
			if ( acqFunc == null )
			{
				return false;
			}
			// Both names go through StringUtils.Prepare before comparing, so the match follows
			// that normalization and not the raw text.
			string quanCompoundNameClean = StringUtils.Prepare(quanCompoundName);
			uint chanCount = acqFunc.GetNumChannels(); 
			for ( uint chan = 0; chan < chanCount; chan++ )
			{
				string acqCompoundNameClean = StringUtils.Prepare(acqFunc.GetCompoundName(chan));
				// If no channel matches the name, the list stays empty and the method still
				// returns true. A single compound can match several channels.
				if ( quanCompoundNameClean.CompareTo(acqCompoundNameClean) == 0 )
				{
					MassPair msMassPair = new MassPair(-1,-1);
					if ( ! ExtractTraceMasses( acqFunc, chan, ref msMassPair ) )
					{
						// Channels are shown as 1-based in the message, so channel 0 appears as 1.
						Report.Output( Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToExtractFromAcquisitionFunction"),Report.Format( quanCompoundName ),Report.Format(funcNumber.ToString()),Report.Format((float)(chan+1)),Report.Format(msMethodFileName));
						return false; 
					}
					msMassPairs.Add(msMassPair);
				}
			}
			return true;
		}

		private bool ExtractTraceMasses( AcquisitionFunction	acqFunc, 
			uint					funcNumber,
			float					quanCompoundRT,
			ref List<MassPair>       msMassPairs )
		{
			// mass spec does not have any acq func or masses overridden
			if ( acqFunc == null )
			{
				return false;
			}
			uint chanCount = acqFunc.GetNumChannels();
			float funcStartTime = acqFunc.FunctionStartTime;
			for ( uint chan = 0; chan < chanCount; chan++ )
			{
				string acqCompoundNameClean = StringUtils.Prepare(acqFunc.GetCompoundName(chan));
				// Only channels without a compound name count here, so channels that already carry
				// a name are left to the name-based pass.
				if ( acqCompoundNameClean.Length == 0 )
				{
					MassPair msMassPair = new MassPair(-1,-1);
					if ( ! ExtractTraceMasses( acqFunc, chan, ref msMassPair ) )
					{
						Report.Output( Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToExtractFromAcquisitionFunction"),Report.Format("" ),Report.Format(funcNumber.ToString()),Report.Format((float)(chan+1)), Report.Format(msMethodFileName));
						return false; 
					}
					msMassPairs.Add(msMassPair);
				}
			}
			return true;
		}

		private bool ExtractTraceMasses( AcquisitionFunction	acqFunc, 
										 uint					funcNumber,
										 ref List<MassPair>     msMassPairs )
		{
			// mass spec does not have any acq func or masses overridden
			if ( acqFunc == null )
			{
				return false;
			}
			// Gathers every channel of the function, whatever its name. One bad channel fails the
			// whole function.
			uint chanCount = acqFunc.GetNumChannels(); 
			for ( uint chan = 0; chan < chanCount; chan++ )
			{
				MassPair msMassPair = new MassPair(-1,-1);
				float funcStartTime = acqFunc.FunctionStartTime;
				if ( ! ExtractTraceMasses( acqFunc, chan, ref msMassPair ) )
				{
					Report.Output( Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToExtractFromAcquisitionFunction"),"Unknown",Report.Format(funcNumber.ToString()),Report.Format((float)(chan+1)),Report.Format(msMethodFileName));
					return false; 
				}
				msMassPairs.Add(msMassPair);
			}
			return true;
		}

		/// <summary>
		/// The transition mode set at construction decides the parse. A mode that is neither MRM
		/// nor SIR always fails.
		/// </summary>
		public bool ExtractTraceMasses( AcquisitionFunction acqFunc, uint channel, ref MassPair massPair )
		{
			if ( CompoundDatabase.IsMRM(transMode) )
			{
				return ExtractTraceMassesForMRM(acqFunc,channel,ref massPair);
			}
			else if ( CompoundDatabase.IsSIR(transMode) )
			{
				return ExtractTraceMassesForSIR(acqFunc,channel,ref massPair);
			}
			return false;
		}

		/// <summary>
		/// Mass spec allows for trace information to be overriden. This must take precedence over the values
		/// stored in the acqusition function channel.
		/// </summary>
		/// <param name="acqFunc"></param>
		/// <param name="channel"></param>
		/// <param name="massPair"></param>
		/// <returns></returns>
		private bool ExtractTraceMassesForMRM( AcquisitionFunction acqFunc, uint channel, ref MassPair massPair )
		{
			// mass spec does not have any acq func or masses overridden
			if ( acqFunc == null )
			{
				return false;
			}

			// For MRM, GetSirMass gives the parent mass and GetSirMass2 gives the product mass.
			massPair.ParentMass = (float) acqFunc.GetSirMass(channel);
			massPair.ProductMass = (float) acqFunc.GetSirMass2(channel);
			return true;
		}

		private bool ExtractTraceMassesForSIR( AcquisitionFunction acqFunc, uint channel, ref MassPair massPair )
		{
			// mass spec does not have any acq func or masses overridden
			if ( acqFunc == null )
			{
				return false;
			}

			massPair.ParentMass = (float) acqFunc.GetSirMass(channel);
			massPair.ProductMass = -1;
			return true;
		}
        
		/// <summary>
		/// In this case we should use the targetTrace rather than the quanTrace because
		/// the target ion can override the quanTrace.
		/// </summary>
		/// <param name="quanCompound"></param>
		/// <param name="massPairs"></param>
		/// <returns></returns>
		public bool ExtractTraceMasses( CQuanMethod.CQuanCompound quanCompound, ref List<MassPair> massPairs )
		{
            // Index 0 holds the quantification trace and the later indexes hold the target traces.
            // See GetTraces.
            string[] targetTraces = GetTraces(quanCompound);
			for ( int i = 0; i < CQuanMethod.CQuanCompound.MAX_TARGET_IONS; i++ )
			{
				MassPair massPair = new MassPair(-1,-1);
				// Empty slots are skipped, so a compound with no traces returns true with an empty
				// list, while any trace that is present but malformed fails the whole compound.
				if ( targetTraces[i] != null &&
					 targetTraces[i].Length > 0 )
				{

					if ( CompoundDatabase.IsMRM(transMode) )
					{
						if ( ! ExtractTraceMassesForMRM(quanCompound, targetTraces[i], ref massPair ) )
						{
							Report.Output( Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToExtractFromQuanCompound"),Report.Format(quanCompound.Name), ResourceClassLibrary.ResourceMgr.GetString("MRM"), Report.Format(quanMethodFileName) );
							return false;
						}
						massPairs.Add(massPair);
					}
					else if ( CompoundDatabase.IsSIR(transMode) )
					{
						if ( ! ExtractTraceMassesForSIR(quanCompound, targetTraces[i], ref massPair ) )
						{
                           Report.Output(Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToExtractFromQuanCompound"), Report.Format(quanCompound.Name), ResourceClassLibrary.ResourceMgr.GetString("SIR"), Report.Format(quanMethodFileName) );
							return false;
						}
						massPairs.Add(massPair);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// For MRM we can parse the quanTrace which should look like
		/// 274 > 135. Therefore you can get back a parent and product.
		/// </summary>
		/// <param name="quanCompound"></param>
		/// <param name="targetTrace"></param>
		/// <param name="massPair"></param>
		public bool ExtractTraceMassesForMRM( CQuanMethod.CQuanCompound quanCompound, string targetTrace, ref MassPair massPair )
		{
			if ( targetTrace == null || targetTrace.Length == 0 )
			{
				// if the quanTrace is empty then quit immediatley.
				Report.Output( Reporter.MODE.ERROR,ResourceClassLibrary.ResourceMgr.GetString("ErrorNoTraceInformation"),Report.Format( quanCompound.Name ), Report.FormatFileName(quanMethodFileName) );
				return false;
			}

			int seperatorIndex = targetTrace.IndexOf(TRACE_SEPERATOR);
			string[] masses = null;
			if ( seperatorIndex == -1 )
			{
				// Only one trace present -> something to do with the measurement type being MRM or SIR
				Report.Output( Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorTraceFormatForSIR"), Report.Format(quanCompound.Name), Report.FormatFileName(quanMethodFileName), Report.Format(targetTrace) );
				return false;
			}
			else
			{
				// Regex.Split treats the separator as a pattern. " > " has no special characters,
				// so it splits on the literal text. "1 > 2 > 3" gives three parts and is rejected.
				masses = Regex.Split(targetTrace,TRACE_SEPERATOR);
				if ( masses.Length != 2 )
				{
					Report.Output( Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorTraceFormatIncorrect"), Report.Format(quanCompound.Name), Report.FormatFileName(quanMethodFileName), Report.Format(targetTrace) );
					return false;
				}
			}

			// Masses are written with a decimal point whatever the machine's culture. float.Parse
			// throws on text that is not a number, so such text raises an exception instead of
			// returning false.
			massPair.ParentMass = float.Parse(masses[0], CultureInfo.InvariantCulture);
			massPair.ProductMass = float.Parse(masses[1], CultureInfo.InvariantCulture);
			return true;
		}

		/// <summary>
		/// For SIR we can just parse the quanTrace which should look like
		/// 274. Therefore you can get back just a parent.
		/// </summary>
		/// <param name="quanCompound"></param>
		/// <param name="targetTrace"></param>
		/// <param name="massPair"></param>
		public bool ExtractTraceMassesForSIR( CQuanMethod.CQuanCompound quanCompound, string targetTrace, ref MassPair massPair )
		{
			if ( targetTrace == null || targetTrace.Length == 0 )
			{
				// if the targetTrace is empty then quit immediatley.
				Report.Output( Reporter.MODE.ERROR,ResourceClassLibrary.ResourceMgr.GetString("ErrorNoTraceInformation"),Report.Format( quanCompound.Name ), Report.FormatFileName(quanMethodFileName) );
				return false;
			}

			int index = targetTrace.IndexOf(TRACE_SEPERATOR);
			// A separator here means the text is an MRM trace, which the SIR mode rejects.
			if ( index != -1 )
			{
				// Two traces present -> something to do with the measurement type being MRM or SIR
				Report.Output( Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorTraceFormatForMRM"), Report.Format(quanCompound.Name), Report.FormatFileName(quanMethodFileName), Report.Format(targetTrace) );
				return false;
			}

			// Reads a decimal point whatever the culture, and throws on text that is not a number.
			massPair.ParentMass = float.Parse(targetTrace, CultureInfo.InvariantCulture);
			massPair.ProductMass = -1;
			return true;
		}

		private string[] GetTraces( CQuanMethod.CQuanCompound quanCompound )
		{
			// Slot 0 is the quantification trace, and target trace i goes into slot i+1.
			// MAX_TARGET_IONS therefore counts the quantification trace as well.
			string[] targetTraces = new string[CQuanMethod.CQuanCompound.MAX_TARGET_IONS];
			targetTraces[0] = quanCompound.QuanTrace;
			for ( int i = 0; i < CQuanMethod.CQuanCompound.MAX_TARGET_IONS-1; i++ )
			{
				targetTraces[i+1] = quanCompound.GetTargetTrace(i);
			}
			return targetTraces;
		}
	}
}
