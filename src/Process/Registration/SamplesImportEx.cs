using System;
using System.Collections.Generic;
using System.IO;
using DataAccess.Entities;
using DataAccess.Enums;
using Rotor.Properties;

namespace Rotor.Process.Registration
{
	public static partial class SamplesImport<T>
	{
		/// <summary>
		/// Reads one line written by PackSampleIntoStringEx: the columns by the indices of the import schema, the
		/// patient found by its external id (or made new), the biomaterial by name and the methodics by their
		/// "code#" list, each looked up once per import. A line without a number gives null; an unknown
		/// biomaterial or methodic stops the import.
		/// </summary>
		private static T ParseSampleStringEx(
			string sampleInfo,
			Dictionary<string, Patient> loadedPatients,
			Dictionary<string, Biomaterial> loadedBiomaterials,
			Dictionary<string, Methodic> loadedMethodics)
		{
			var schema = Settings.Default.SampleImportSchema;
			string[] fields = sampleInfo.Split(schema.SampleInfoSeparateChars);
			Func<int, string> field = i => i >= 0 && i < fields.Length ? fields[i].Trim() : "";

			string number = field(schema.SampleNumIndx);
			if (string.IsNullOrEmpty(number))
				return null;

			var sample = new T { Prefix = field(schema.SamplePrefixIndx), Number = number, Suffix = field(schema.SamplePostfixIndx) };

			string patientExId = field(schema.PatientExternalIdIndx);
			if (!string.IsNullOrEmpty(patientExId))
			{
				Patient patient;
				if (!loadedPatients.TryGetValue(patientExId, out patient))
				{
					patient = Patient.SingleOrDefault(o => o.ExternalId == patientExId)
						?? new Patient { Info = field(schema.PatientInfoIndx), AdditionalInfo = field(schema.PatientInfoExIndx), ExternalId = patientExId };
					loadedPatients.Add(patientExId, patient);
				}
				sample.Patient = patient;
			}

			string biomaterialName = field(schema.BiomaterialNameIndx);
			if (!string.IsNullOrEmpty(biomaterialName))
			{
				Biomaterial biomaterial;
				if (!loadedBiomaterials.TryGetValue(biomaterialName, out biomaterial))
				{
					biomaterial = Biomaterial.SingleOrDefault(o => o.Name == biomaterialName);
					if (biomaterial == null)
						throw new InvalidDataException(string.Format("Unknown biomaterial '{0}'", biomaterialName));
					loadedBiomaterials.Add(biomaterialName, biomaterial);
				}
				sample.Biomaterial = biomaterial;
			}

			DateTime date;
			if (DateTime.TryParse(field(schema.SamplingDateIndx), out date))
				sample.SamplingDate = date;
			// A row without a registration date is a sample registered now.
			sample.CreatedOn = DateTime.TryParse(field(schema.SampeRegDateIndx), out date) ? date : DateTime.Now;

			foreach (string code in field(schema.MethodicsIndx).Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Methodic methodic;
				if (!loadedMethodics.TryGetValue(code, out methodic))
				{
					methodic = Methodic.SingleOrDefault(o => o.Code == code);
					if (methodic == null)
						throw new InvalidDataException(string.Format("Unknown methodic code '{0}'", code));
					loadedMethodics.Add(code, methodic);
				}
				sample.Orders.Add(new SampleMethodic
				{
					MethodicId = methodic.Id,
					Code = methodic.Code,
					ShortName = methodic.ShortName,
					OrderStatus = OrderStatus.Accepted,
					MethodicStatus = (MethodicStatus)methodic.Status
				});
			}
			// The orders are all known now; nothing is to be read from the database for this new sample.
			sample.OrdersInitiated = true;
			return sample;
		}
	}
}
