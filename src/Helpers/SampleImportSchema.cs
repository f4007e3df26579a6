/*
 * Holds the column positions used to split a line of a sample file into fields, plus the separator
 * characters. The constructor numbers the columns 0 to 10 in a fixed order. The prefix and postfix
 * columns can be switched off and on, which moves each later active column down or up by one so
 * the positions stay contiguous. While a column is off its index is -1, and its former position is
 * kept in the matching Old property so it can be put back.
 */
using System.Xml.Serialization;

namespace Rotor.Helpers
{
    /// <summary>
    /// Описывает схему парсинга файлов с пробами
    /// </summary>
    public class SampleImportSchema
    {
        #region Свойства
        /// <summary>
        /// Количество свойств, сериализуемых при сохранении схемы-
        /// </summary>
        [XmlIgnore]
        public int PropertiesCount { get; private set;}

        #region Для возможности включения/выключения колонок с префиксами и постфиксами

        /// <summary>
        /// -1 while the prefix column is on; otherwise the position it had when it was switched
        /// off.
        /// </summary>
        private int oldSamplePrefixIndx = -1;

        /// <summary>
        /// Public and writable, so it is saved and loaded with the schema and a disabled column's
        /// position is kept.
        /// </summary>
        public int OldSamplePrefixIndx
        {
            get { return oldSamplePrefixIndx; }
            set { oldSamplePrefixIndx = value; }
        }

        private int oldSamplePostfixIndx = -1;

        public int OldSamplePostfixIndx
        {
            get { return oldSamplePostfixIndx; }
            set { oldSamplePostfixIndx = value; }
        }
        #endregion Для возможности включения/выключения колонок с префиксами и постфиксами

        #region Для импорта проб


        /// <summary>
        /// Passed by ref to EnableIndx, so writes through that parameter change SamplePrefixIndx
        /// itself.
        /// </summary>
        private int samplePrefixIndx;

        public int SamplePrefixIndx
        {
            get { return samplePrefixIndx; }
            set { samplePrefixIndx = value; }
        }

        public int SampleNumIndx { get; set; }

        private int samplePostfixIndx;

        public int SamplePostfixIndx
        {
            get { return samplePostfixIndx; }
            set { samplePostfixIndx = value; }
        }

        public int PatientInfoIndx { get; set; }
   
        public int PatientInfoExIndx { get; set; }
     
        public int PatientExternalIdIndx { get; set; }

        public int BiomaterialNameIndx { get; set; }


        public int SamplingDateIndx { get; set; }

        public int SampeRegDateIndx { get; set; }

        public int MethodicsIndx { get; set; }

        /// <summary>
        /// Индекс в ряду данных с значением ID пациента (PatientId) во внешней системе<br/>
        /// (новое поле, в старых версиях его не было)
        /// </summary>
        public int PatientIdIndx { get; set; }

        public char[] SampleInfoSeparateChars {get;set;}
        public char[] SamplesSeparateChars {get;set;}
        #endregion Для импорта проб
        #endregion Свойства

        public SampleImportSchema()
        {
            PropertiesCount = 0;
            // Post-increment gives 0, 1, 2 and so on in this order; SampeRegDateIndx (7) precedes
            // SamplingDateIndx (8), and reordering these lines changes which file column each
            // field is read from.
            SamplePrefixIndx = PropertiesCount++;
            SampleNumIndx = PropertiesCount++;
            SamplePostfixIndx = PropertiesCount++;
            PatientInfoIndx = PropertiesCount++;
            PatientInfoExIndx = PropertiesCount++;
            PatientExternalIdIndx = PropertiesCount++;
            BiomaterialNameIndx = PropertiesCount++;
            SampeRegDateIndx = PropertiesCount++;
            SamplingDateIndx = PropertiesCount++;
            MethodicsIndx = PropertiesCount++;
            // No increment here, so PatientIdIndx is 10 and PropertiesCount stays at 10.
            PatientIdIndx = PropertiesCount;

            // Either character in a set acts as a separator: tab or semicolon between fields, CR
            // or LF between samples.
            SampleInfoSeparateChars = new char[] { '\t', ';' };
            SamplesSeparateChars = new char[] { '\r', '\n' };
        }

        /// <summary>
        /// Включение/выключение колонки с префиксами (Методика, Префикс штрих кода, Постфикс штрих кода и так далее идут в строгом порядке) <br/>
        /// Устанавливает все свойства на их значения в случае enable == true или -1 в случае enable == false <br/>
        /// </summary>
        /// <param name="enable"></param>
        public void EnableSamplePrefix(bool enable)
        {
           EnableIndx(enable, ref oldSamplePrefixIndx, ref samplePrefixIndx);
        }

         /// <summary>
        /// Включение/выключение колонки с постфиксами (Методика, Префикс штрих кода, Постфикс штрих кода и так далее идут в строгом порядке) <br/>
        /// Устанавливает все свойства на их значения в случае enable == true или -1 в случае enable == false <br/>
        /// </summary>
        /// <param name="enable"></param>
        public void EnableSamplePostfix(bool enable)
        {
            EnableIndx(enable, ref oldSamplePostfixIndx, ref samplePostfixIndx);
        }

        /// <summary>
        /// oldIndx and Indx are refs to the chosen column's fields, so that column's property
        /// changes as Indx is written.
        /// </summary>
        private void EnableIndx(bool enable, ref int oldIndx, ref int Indx)
        {
             if (enable)
            {
                // Enabling a column that is already on does nothing, because oldIndx is -1 then.
                if (oldIndx != -1)
                {
                    // Indx is still -1, so the restored column is skipped while the others at or
                    // after its old spot move right. Example: with the prefix off, SampleNumIndx
                    // is 0 and PatientIdIndx 9; enabling makes them 1 and 10, then the prefix
                    // takes 0.
                    if (this.SamplePrefixIndx != -1 && this.SamplePrefixIndx >= oldIndx) { this.SamplePrefixIndx += 1; }
                    if (this.SamplePostfixIndx != -1 && this.SamplePostfixIndx >= oldIndx) { this.SamplePostfixIndx += 1; }
                    if (this.SampleNumIndx != -1 && this.SampleNumIndx >= oldIndx) { this.SampleNumIndx += 1; }
                    if (this.PatientInfoIndx != -1 && this.PatientInfoIndx >= oldIndx) { this.PatientInfoIndx += 1; }
                    if (this.PatientInfoExIndx != -1 && this.PatientInfoExIndx >= oldIndx) { this.PatientInfoExIndx += 1; }
                    if (this.PatientExternalIdIndx != -1 && this.PatientExternalIdIndx >= oldIndx) { this.PatientExternalIdIndx += 1; }
                    if (this.BiomaterialNameIndx != -1 && this.BiomaterialNameIndx >= oldIndx) { this.BiomaterialNameIndx += 1; }
                    if (this.SampeRegDateIndx != -1 && this.SampeRegDateIndx >= oldIndx) { this.SampeRegDateIndx += 1; }
                    if (this.SamplingDateIndx != -1 && this.SamplingDateIndx >= oldIndx) { this.SamplingDateIndx += 1; }
                    if (this.MethodicsIndx != -1 && this.MethodicsIndx >= oldIndx) { this.MethodicsIndx += 1; }
                    if (this.PatientIdIndx != -1 && this.PatientIdIndx >= oldIndx) { this.PatientIdIndx += 1; }

                    Indx = oldIndx;
                    oldIndx = -1;
                }
            }
            else
            {
                // Indx is set to -1 before the shifts, so the column being switched off is not
                // decremented itself.
                oldIndx = Indx;
                Indx = -1;

                // Each active column at or after the freed position moves left. Example: switching
                // off the postfix at 2 leaves the prefix at 0 and SampleNumIndx at 1, moves
                // PatientInfoIndx from 3 to 2 and PatientIdIndx from 10 to 9.
                if (this.SamplePrefixIndx != -1 && this.SamplePrefixIndx >= oldIndx) { this.SamplePrefixIndx -= 1; }
                if (this.SamplePostfixIndx != -1 && this.SamplePostfixIndx >= oldIndx) { this.SamplePostfixIndx -= 1; }
                if (this.SampleNumIndx != -1 && this.SampleNumIndx >= oldIndx) { this.SampleNumIndx -= 1; }
                if (this.PatientInfoIndx != -1 && this.PatientInfoIndx >= oldIndx) { this.PatientInfoIndx -= 1; }
                if (this.PatientInfoExIndx != -1 && this.PatientInfoExIndx >= oldIndx) { this.PatientInfoExIndx -= 1; }
                if (this.PatientExternalIdIndx != -1 && this.PatientExternalIdIndx >= oldIndx) { this.PatientExternalIdIndx -= 1; }
                if (this.BiomaterialNameIndx != -1 && this.BiomaterialNameIndx >= oldIndx) { this.BiomaterialNameIndx -= 1; }
                if (this.SampeRegDateIndx != -1 && this.SampeRegDateIndx >= oldIndx) { this.SampeRegDateIndx -= 1; }
                if (this.SamplingDateIndx != -1 && this.SamplingDateIndx >= oldIndx) { this.SamplingDateIndx -= 1; }
                if (this.MethodicsIndx != -1 && this.MethodicsIndx >= oldIndx) { this.MethodicsIndx -= 1; }
                if (this.PatientIdIndx != -1 && this.PatientIdIndx >= oldIndx) { this.PatientIdIndx -= 1; }
            }

        }
    }
}
