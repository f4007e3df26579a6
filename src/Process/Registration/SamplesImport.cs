/*
 * Imports samples from the clipboard or from a delimited text file, and exports samples to such a
 * file, with column positions set by Settings.Default.SampleImportSchema. Each public entry point
 * picks a source and a parser delegate. PasteSamples and ReadSamples split the raw text into
 * tokens, and AddNewSamples feeds each token to the parser along with three caches shared across
 * that one import. Export writes a header row from CreateFileHeader, then one row per sample from
 * PackSampleIntoStringEx. Both walk the schema indexes in the same order so the columns line up,
 * and ReadSamples skips the first line to step over that header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using CommonLib;
using DataAccess.Entities;
using Rotor.Helpers;
using Rotor.Properties;
using Rotor.Process.Registration.Localization;

namespace Rotor.Process.Registration
{
	public static partial class SamplesImport<T> where T : Sample, ISampleWithOrders, new()
	{
		/// <summary>
		/// Parser signature: it takes one token plus per-import caches of patients, biomaterials
		/// and methodics keyed by string, and returns a sample or null to skip it.
		/// </summary>
		private delegate T ParseSampleInfo(
			string sampleInfo,
			Dictionary<string, Patient> loadedPatients,
			Dictionary<string, Biomaterial> loadedBiomaterials,
			Dictionary<string, Methodic> loadedMethodics);

		/// <summary>
		/// The caches are created fresh on each call and passed to every parse, so within one
		/// import a parser can reuse objects across tokens, but nothing carries over to the next
		/// import. Null or empty tokens are skipped and null results are dropped, so the list can
		/// be shorter than the input; empty input gives an empty list.
		/// </summary>
		private static IList<T> AddNewSamples(IEnumerable<string> sampleStrings, ParseSampleInfo func)
		{
			List<T> samples = new List<T>();

			Dictionary<string, Patient> loadedPatients = new Dictionary<string, Patient>();
			Dictionary<string, Biomaterial> loadedBiomaterials = new Dictionary<string, Biomaterial>();
			Dictionary<string, Methodic> loadedMethodics = new Dictionary<string, Methodic>();

			foreach (string sampleString in sampleStrings)
			{
				if (string.IsNullOrEmpty(sampleString))
					continue;

				T sample = func(sampleString, loadedPatients, loadedBiomaterials, loadedMethodics);

				if (sample != null)
					samples.Add(sample);
			}

			return samples;
		}

		/// <summary>
		/// Simplest parser: it ignores the caches and makes a new sample whose Number is the whole
		/// token, with no splitting or trimming.
		/// </summary>
		private static T ParseSampleString(
			string sampleInfo,
			Dictionary<string, Patient> loadedPatients,
			Dictionary<string, Biomaterial> loadedBiomaterials,
			Dictionary<string, Methodic> loadedMethodics)
		{
			T result = new T();
			result.Number = sampleInfo;
			return result;

		}

		private static IList<T> PasteSamples(ParseSampleInfo func)
		{
			try
			{
				// Reads the clipboard in its Unicode text format; an empty or missing value falls
				// through to the empty result.
				var clipboardSt = Utilities.Helpers.Shugar.GetDataFromClipboard<string>("UnicodeText");
				if (!string.IsNullOrEmpty(clipboardSt))
				{
					// Each piece between separator characters becomes one sample token.
					string[] sampleStrings = clipboardSt.Split(Settings.Default.SampleImportSchema.SamplesSeparateChars);
					return AddNewSamples(sampleStrings, func);
				}
			}
			catch (Exception ex)
			{
				// Any failure while reading or parsing is shown to the user as an error message
				// and yields an empty array instead of propagating.
				new UnknownException(ex);
				Helpers.Shugar.ShowErrorMessage(SamplesImportRes.ImportErrorMessage);
			}

			return new T[0];
		}

		private static IList<T> ReadSamples(string filename, ParseSampleInfo func)
		{
			string[] allLines = null;

			try
			{
				// Reading the whole file up front means a locked file fails here with IOException,
				// which gets a "file busy" warning rather than the generic import error.
				allLines = File.ReadAllLines(filename, Encoding.Default); // считываем весь файл
			}
			catch (IOException)
			{
				Helpers.Shugar.ShowWarningMessage(Rotor.Process.Registration.Localization.SamplesImportRes.FileIsBusyMessage);
				return new T[0];
			}

			if (allLines != null && allLines.Length > 0)
			{
				try
				{
					// Every field of every data line is added as its own token, so a line holding
					// several separated values yields several parse calls, not one per line.
					var brows = new List<string>();

					// пропускаем строку заголовка
					foreach (string s in allLines.Skip(1))
					{
						if (string.IsNullOrEmpty(s))
							continue;
						brows.AddRange(s.Split(Settings.Default.SampleImportSchema.SamplesSeparateChars));
					}
					return AddNewSamples(brows, func);
				}
				catch (Exception ex)
				{
					new UnknownException(ex);
					Helpers.Shugar.ShowErrorMessage(SamplesImportRes.ImportErrorMessage);
				}
			}

			return new T[0];
		}

		public static IList<T> PasteNewSamples()
		{
			return PasteSamples(ParseSampleString);
		}

		public static IList<T> PasteNewSamplesEx()
		{
			return PasteSamples(ParseSampleStringEx);
		}

		public static IList<T> ReadNewSamples(string filename)
		{
			return ReadSamples(filename, ParseSampleString);
		}

		public static IList<T> ReadNewSamplesEx(string filename)
		{
			return ReadSamples(filename,ParseSampleStringEx);
		}

		public static void WriteSamplesInfo(string filename, IEnumerable<T> samples)
		{
			// Writes the extended schema layout with a header line first, which matches
			// ReadSamples skipping its first line. The file is overwritten and uses
			// Encoding.Default, the same encoding ReadSamples reads with.
			File.WriteAllText(filename, PackAllSampleIntoStringEx(samples), Encoding.Default);
		}


		/// <summary>
		/// Формирует строку выгрузки образцов в зависимости от настроек драйвера.
		/// </summary>
		/// <param name="samples"> Коллекция образцов.</param>
		/// <returns>Строка выгрузки.</returns>
		private static string PackAllSampleIntoStringEx(IEnumerable<T> samples)
		{
			ApplicationLogger.Debug(@"start PackAllSampleIntoStringEx");

			var outputSt = new StringBuilder();

			// формируем шапку выгрузки
			outputSt.Append(CreateFileHeader()); 

			foreach (T sample in samples) 
			{
				ApplicationLogger.Debug("do PackSampleIntoStringEx for {0}", sample.FullId);
				// AppendLine ends every sample row with a newline, including the last one.
				outputSt.AppendLine(PackSampleIntoStringEx(sample));
			}

			ApplicationLogger.Debug("result {0}", outputSt.ToString());

			return outputSt.ToString();
		}

		/// <summary>
		/// Формирует шапку выгрузки в зависимости от настроек драйвера.
		/// </summary>
		/// <returns> Строка шапки выгрузки.</returns>
		private static string CreateFileHeader() 
		{
			var schema = Settings.Default.SampleImportSchema;
			var outputSt = new StringBuilder(); 

			// The loop bound is inclusive, so PropertiesCount acts as the highest column index,
			// not a count. Each index takes the first branch whose schema index matches. An index
			// that matches none writes nothing, not even ';', and if two schema fields share an
			// index, only the earlier branch in this chain appears.
			for(int i = 0; i <= schema.PropertiesCount; i++)
			{
				if (i == schema.SamplePrefixIndx)
				{
					outputSt.Append(Localization.SamplesImportRes.SamplePrefixFileHeader).Append(';');
				}
				else if (i == schema.SampleNumIndx)
				{
					outputSt.Append(Localization.SamplesImportRes.SampleNumberFileHeader).Append(';');
				}
				else if (i == schema.SamplePostfixIndx)
				{
					outputSt.Append(Localization.SamplesImportRes.SampleSuffixFileHeader).Append(';');
				}
				else if (i == schema.PatientInfoIndx)
				{
					outputSt.Append(Localization.SamplesImportRes.PatientInfoFileHeader).Append(';');
				}
				else if (i == schema.PatientInfoExIndx)
				{
					outputSt.Append(Localization.SamplesImportRes.PatientAdditionalInfoFileHeader).Append(';');
				}
				else if (i == schema.PatientExternalIdIndx)
				{
					outputSt.Append(Localization.SamplesImportRes.PatientExternalIdFileHeader).Append(';');
				}
				else if (i == schema.BiomaterialNameIndx)
				{
					outputSt.Append(Localization.SamplesImportRes.BiomaterialNameFileHeader).Append(';');
				}
				else if (i == schema.SamplingDateIndx)
				{
					outputSt.Append(Localization.SamplesImportRes.SamplingDateFileHeader).Append(';');
				}
				else if (i == schema.SampeRegDateIndx)
				{
					outputSt.Append(Localization.SamplesImportRes.SampleRegistrationDateFileHeader).Append(';');
				}
				else if (i == schema.MethodicsIndx)
				{
					outputSt.Append(Localization.SamplesImportRes.MethodicsFileHeader).Append(';');
				}
				else if (i == schema.PatientIdIndx)
				{
					outputSt.Append(Localization.SamplesImportRes.PatientIdFileHeader).Append(';');
				}
			}

			outputSt.Append(Environment.NewLine);

			return outputSt.ToString();
		}

		/// <summary>
		/// Формирует строку образца в зависимости от настроек драйвера.
		/// </summary>
		/// <param name="sample"> Образец.</param>
		/// <returns>Строка образца.</returns>
		private static string PackSampleIntoStringEx(T sample)
		{
			var schema = Settings.Default.SampleImportSchema;
			string prefix = sample.Prefix;
			string num = sample.Number;
			string suffix = sample.Suffix;
			string patientInfo = "";
			string patientInfoEx = "";
			string patientExId = "";
			string patientId = "";

			// Patient columns are filled only when the sample has a patient with a non-null
			// ExternalId; otherwise all four stay empty.
			if (sample.Patient != null)
			{
				if (sample.Patient.ExternalId != null)
				{
					patientInfo = sample.Patient.Info;
					patientInfoEx = sample.Patient.AdditionalInfo;
					patientExId = sample.Patient.ExternalId;
					patientId = sample.Patient.Id.ToString();
				}
			}

			// Biomaterial must be non-null here, since there is no fallback as there is for the
			// patient. The dates use ToString() with the current culture, so their text depends on
			// the machine's regional settings.
			string biomaterial = sample.Biomaterial.Name;
			string tmfSampling = sample.SamplingDate.ToString();
			string tmfRegist = sample.CreatedOn.ToString();
			
			var methodBr = new StringBuilder(); 
			// Each non-empty methodic code is followed by '#', so codes GLU and ALT give
			// "GLU#ALT#", and a sample with no coded orders gives an empty field.
			foreach (SampleOrder med in sample.SampleOrders)
			{
				if (!string.IsNullOrEmpty(med.Methodic.Code))
				{
					methodBr.AppendFormat("{0}#", med.Methodic.Code); 
				}
			}

			var outputSt = new StringBuilder();

			// This is the same walk as the header. Every field, the last
			// included, is followed by ';'. With prefix at 0, number at 1 and PropertiesCount 1,
			// sample A/123 gives "A;123;".
			for (int i = 0; i <= schema.PropertiesCount; i++)
			{
				if (i == schema.SamplePrefixIndx)
				{
					outputSt.Append(prefix).Append(';');
				}
				else if (i == schema.SampleNumIndx)
				{
					outputSt.Append(num).Append(';');
				}
				else if (i == schema.SamplePostfixIndx)
				{
					outputSt.Append(suffix).Append(';');
				}
				else if (i == schema.PatientInfoIndx)
				{
					outputSt.Append(patientInfo).Append(';');
				}
				else if (i == schema.PatientInfoExIndx)
				{
					outputSt.Append(patientInfoEx).Append(';');
				}
				else if (i == schema.PatientExternalIdIndx)
				{
					outputSt.Append(patientExId).Append(';');
				}
				else if (i == schema.BiomaterialNameIndx)
				{
					outputSt.Append(biomaterial).Append(';');
				}
				else if (i == schema.SamplingDateIndx)
				{
					outputSt.Append(tmfSampling).Append(';');
				}
				else if (i == schema.SampeRegDateIndx)
				{
					outputSt.Append(tmfRegist).Append(';');
				}
				else if (i == schema.MethodicsIndx)
				{
					outputSt.Append(methodBr).Append(';');
				}
				else if (i == schema.PatientIdIndx) // это поле добавили для совместимости прежнего импорта
				{
					outputSt.Append(patientId).Append(';');
				}
			}
			
			return outputSt.ToString();
		}
	}

}
