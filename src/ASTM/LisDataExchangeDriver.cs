/*
 * Exchanges orders, work lists and results with a laboratory information system over an ASTM
 * driver that runs on a serial port or a TCP/IP connection. A single static instance is built,
 * stopped and rebuilt from application settings by StandBy, Shutdown, ReStart and ReStartIfNeeded,
 * and the other static entry points forward to it only while it exists. Incoming patient order
 * packets and device task records arrive as driver events and are turned into saved patients,
 * samples, sample orders, device tasks and rotor positions. Outgoing results go through two steps:
 * a SampleOrder or SampleResult is first flattened into a PatientResultsInfo, which is then
 * converted into ASTM patient, order and result records and sent. Sample identifiers are split
 * into prefix, number and suffix by configured lengths, and the same split is used both when
 * orders are received and when samples are looked up to answer queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Text;

namespace Rotor.ASTM
{
  using AstmLib;
  using AstmLib.Defines;
  using AstmLib.Hardware;
  using AstmLib.Hardware.Serial;
  using AstmLib.Hardware.TcpIp;
  using AstmLib.Records;
  using CommonLib;
  using ControlLibrary.Popups.MessageBox;
  using DataAccess.Entities;
  using DataAccess.Enums;
  using DeviceDriverLib;
  using Rotor.Properties;
  using RotorExternalDataExchange;
  using RotorExternalDataExchange.ASTM;
  using RotorExternalDataExchange.ASTM.Records;
  using RotorExternalDataExchange.ASTM.Records.AstmExtension;
  using System.Windows;
  using BloodDataExchange.Internal;

  /// <summary>
  /// Класс, обеспечивающий загрузку данных из АРМ обеспечения выполнения заявок.
  /// </summary>
  public class LisDataExchangeDriver
  {
    #region Fields

    /// <summary>
    /// Драйвер обмена данными с АРМ.
    /// </summary>
    private static LisDataExchangeDriver driver;

    /// <summary>
    /// ASTM-драйвер обмена даными с лабораторией.
    /// </summary>
    private RotorAstmDeviceDriver astmDriver;
    /// <summary>
    /// Shared by the hardware driver and the ASTM driver of every instance this class creates, so
    /// the same logger object survives restarts.
    /// </summary>
    private static readonly ASTMLogger driverLogger = new ASTMLogger();
    #endregion

    #region Methods

    /// <summary>
    /// Старт LIS драйвера.
    /// </summary>
    public static void StandBy()
    {
      // An instance is created only when none exists and exchange is enabled in the settings, so
      // calling StandBy again while one is running does nothing.
      try
      {
        ApplicationLogger.Debug("Starting LIS data exchange driver.");
        Settings settings = Settings.Default;
        if (driver == null && settings.IsLisDataExchangeActivated)
        {
          driver = new LisDataExchangeDriver();
          // The physical layer and mode are stored in the settings as integers and cast to their
          // enums here; sender id, receiver id and access password are passed in that order.
          driver.InitAndStart((E_AstmPhysicalLayer)settings.AstmPhysicalLayer, settings, (E_AstmMode)settings.AstmMode, settings.AstmSenderId, settings.AstmReceiverId, settings.AstmAccessPassword);
        }
      }
      catch (Exception ex)
      {
        // On any failure during start-up, the partly built instance is stopped and the static
        // reference is cleared, so a later StandBy or ReStartIfNeeded call begins again from
        // scratch.
        ApplicationLogger.Log(ex);
        if (driver != null)
        {
          driver.Stop();
        }
        driver = null;
        new UnknownException(ex);
      }
    }

    /// <summary>
    /// Does nothing when an ASTM driver already exists. A physical layer value other than Serial or
    /// TcpIp leaves no hardware driver, and only a debug line is logged. The instance then stays
    /// assigned with a null astmDriver, which ReStartIfNeeded treats as a reason to restart.
    /// </summary>
    private void InitAndStart(E_AstmPhysicalLayer astmPhysicalLayer, Settings settings, E_AstmMode mode, string senderId, string receiverId, string accessPassword)
    {
      if (astmDriver == null)
      {
        ASTMHardwareDriver hardwareDriver = null;
        switch (astmPhysicalLayer)
        {
          case E_AstmPhysicalLayer.Serial:
            ApplicationLogger.Debug("Try to start serial COM port driver.");
            // Only the port name is taken from the settings; every other serial parameter keeps
            // the default of SerialPortSettings. Encoding.GetEncoding throws for an unknown
            // encoding name, and StandBy catches that.
            hardwareDriver = new ASTMSerialHardwareDriver(new SerialPortSettings
            {
              PortName = settings.AstmComPortName,
            }, driverLogger, Encoding.GetEncoding(settings.AstmEncoding));
            break;
          case E_AstmPhysicalLayer.TcpIp:
            ApplicationLogger.Debug("Try to start TCP/IP driver.");
            // The TCP/IP driver gets the address, the port, the TCP/IP mode cast from its integer
            // setting, the shared logger, the encoding and the ping flag.
            hardwareDriver = new ASTMTcpIpHardwareDriver2(settings.AstmIpAddress, settings.AstmPortNumber, (E_TcpIpMode)settings.AstmTcpIpMode, driverLogger, Encoding.GetEncoding(settings.AstmEncoding), settings.AstmDoPing);
            break;
        }
        if (hardwareDriver != null)
        {
          astmDriver = new RotorAstmDeviceDriver();
          // Closes the progress dialog whenever the ASTM driver reports that it has stopped. This
          // includes a dialog opened by RequestDeviceTask while a reply is still awaited.
          astmDriver.OnStoped += ControlLibrary.Popups.ProgressBarDialog.Hide;
          astmDriver.Initialize(receiverId, senderId, accessPassword, hardwareDriver, mode, driverLogger);
          astmDriver.Start();
          // The three handlers below are detached again in Stop; OnStoped is not part of that set.
          astmDriver.OrderReceived += astmDriver_OrderReceived;
          astmDriver.QueryReceived += astmDriver_QueryReceived;
          astmDriver.DeviceTaskOrderReceived += astmDriver_DeviceTaskOrderReceived;
          if (mode == E_AstmMode.Import)
          {
            // In Import mode the LIS is asked for all pending samples right after the handlers are
            // attached.
            astmDriver.RequestAllSamples();
          }
        }
        else
        {
          ApplicationLogger.Debug("Error starting hardwareDriver driver.");
        }
      }
    }

    /// <summary>
    /// Остановка LIS драйвера.
    /// </summary>
    public static void Shutdown()
    {
      // The static reference is cleared even when Stop throws, so the next StandBy always builds a
      // new instance.
      if (driver != null)
      {
        try
        {
          driver.Stop();
        }
        catch (Exception ex)
        {
          new UnknownException(ex);
          ApplicationLogger.Log(ex);
        }
        driver = null;
        ApplicationLogger.Debug("LIS data exchange driver shutdown.");
      }
    }

    /// <summary>
    /// Перезапуск LIS драйвера если он настроен таким образом.
    /// </summary>
    public static void ReStartIfNeeded()
    {
      // Compares every setting that feeds InitAndStart with the running driver: sender and
      // receiver ids, password, mode, physical layer, encoding, and the transport settings checked
      // by AreSettingsChanged. Any difference, a missing ASTM or hardware driver, or exchange
      // being switched off leads to ReStart.
      Settings settings = Settings.Default;
      if (driver == null)
      {
        if (settings.IsLisDataExchangeActivated)
        {
          ReStart();
        }
      }
      else if (!settings.IsLisDataExchangeActivated || driver.astmDriver == null || settings.AstmSenderId != driver.astmDriver.SenderId
        || settings.AstmReceiverId != driver.astmDriver.ReceiverId || settings.AstmAccessPassword != driver.astmDriver.AccessPassword
        || settings.AstmMode != (int)driver.astmDriver.Mode || driver.astmDriver.HardwareDriver == null
        || (int)driver.astmDriver.HardwareDriver.PhysicalLayer != settings.AstmPhysicalLayer || settings.AstmEncoding != driver.astmDriver.HardwareDriver.Encoding.WebName
        || driver.astmDriver.HardwareDriver.AreSettingsChanged(settings))
      {
        // When exchange has been switched off, ReStart still runs Shutdown, but its StandBy step
        // creates nothing. The driver therefore stays down. The encoding check compares the
        // setting text with Encoding.WebName by plain string equality, so only an exact match
        // counts as unchanged.
        ReStart();
      }
    }

    /// <summary>
    /// Перестарт LIS драйвера.
    /// </summary>
    public static void ReStart()
    {
      // Blocks the calling thread for 300 ms between stopping the old driver and starting the new
      // one.
      Shutdown();
      System.Threading.Thread.Sleep(300);
      StandBy();
    }

    #region Driver Actions
    /// <summary>
    /// True only when the instance exists and its ASTM driver is started in Import mode.
    /// </summary>
    public static bool CanImportSamplesFromLis()
    {
      return driver != null && driver.CanImportSamples();
    }

    /// <summary>
    /// Запрос заявки от LIS.
    /// </summary>
    /// <param name="barcode">Штрихкод пробирки</param>
    public static string RequestSampleFromLis(string barcode)
    {
      // Both paths yield null, because the instance method RequestSample also always returns null.
      if (driver != null)
      {
        return driver.RequestSample(barcode);
      }
      return null;
    }

    public static void RequestAllSamplesFromLis()
    {
      if (driver != null)
      {
        driver.RequestAllSamples();
      }
    }

    /// <summary>
    /// Отправка результатов в LIS.
    /// </summary>
    /// <param name="sampleResult">Результат теста.</param>
    public static void SendSampleResultsToLis(SampleResult sampleResult)
    {
      if (driver != null)
      {
        // Goes through the one-argument overload, which decides by result status and settings
        // whether anything is sent.
        driver.SendSampleResults(sampleResult);
      }
    }

    /// <summary>
    /// Оправка сообщения в LIS о том, что рабочий список отменён.
    /// </summary>
    /// <param name="sampleOrder">Рабочий список</param>
    public static void SendRejectedOrderToLis(SampleOrder sampleOrder)
    {
      // Sent only when IsSendToLisDeletedOrders is set. Each result of the order is sent
      // separately with DoRejectOrders, so no test values go out. An order with no results sends
      // nothing.
      if (driver != null && Settings.Default.IsSendToLisDeletedOrders)
      {
        foreach (var item in sampleOrder.SampleResults)
        {
          driver.SendSampleResults(item, SendResultsFlags.DoRejectOrders, false);
        }
      }
    }
    /// <summary>
    /// Формирует по результату 
    /// </summary>
    /// <param name="sampleOrder">результат</param>
    /// <returns>пакет ASTM</returns>
    private static PatientResultsInfo MakePatientResultsInfo(SampleOrder sampleOrder)
    {
      // Always builds a packet with exactly one sample entry holding exactly one methodic entry
      // and no test results. The overload that takes a SampleResult depends on that shape and
      // reads it back through index zero of each list.
      PatientResultsInfo patientResultsInfo = new PatientResultsInfo();
      SampleResultInfo sampleResultInfo = new SampleResultInfo
      {
        SampleId = sampleOrder.Sample.FullId,
        SamplingDate = sampleOrder.Sample.SamplingDate,
        SenderInfo = sampleOrder.Sample.SenderInfo,
        SenderOrganization = sampleOrder.Sample.SenderOrganization,
        UserField = sampleOrder.LisUserField
      };

      if (sampleOrder.Sample.Biomaterial != null)
      {
        sampleResultInfo.BiomaterialCode = sampleOrder.Sample.Biomaterial.Code;
      }

      patientResultsInfo.SamplesResults.Add(sampleResultInfo);

      if (sampleOrder.Sample.Patient != null)
      {
        // The local database id travels as the patient identifier and the LIS id separately. On
        // receipt, the reference identifier is parsed back as a long to find the patient by Id.
        patientResultsInfo.PatientIdentifier = sampleOrder.Sample.Patient.Id.ToString();
        patientResultsInfo.PatientLisIdentifier = sampleOrder.Sample.Patient.LisId;
        // A stored sex value outside the three handled cases leaves PatientSex at its default.
        switch ((Sex)sampleOrder.Sample.Patient.Sex)
        {
          case Sex.Undefined:
            patientResultsInfo.PatientSex = PatientSex.Unknown;
            break;
          case Sex.Male:
            patientResultsInfo.PatientSex = PatientSex.Male;
            break;
          case Sex.Female:
            patientResultsInfo.PatientSex = PatientSex.Female;
            break;
        }
        patientResultsInfo.PatientBirthdate = sampleOrder.Sample.Patient.Birthday;
        // Info is split on single spaces: first word surname, second name, third second surname;
        // extra words are dropped, and a patient without Info is sent with an empty name.
        var patientName = (sampleOrder.Sample.Patient.Info ?? "").Split(' ');
        // String.Split always returns at least one element, so the surname is always assigned,
        // possibly as an empty string.
        if (patientName.Length > 0)
        {
          patientResultsInfo.PatientSurname = patientName[0];
        }
        if (patientName.Length > 1)
        {
          patientResultsInfo.PatientName = patientName[1];
        }
        if (patientName.Length > 2)
        {
          patientResultsInfo.PatientSecondSurname = patientName[2];
        }
      }

      // Only the code and the order creation time are filled in. OperatorCode is left as
      // MethodicResultInfo sets it, and the result records later copy it into the Operator field.
      MethodicResultInfo methodicResultInfo = new MethodicResultInfo
      {
        Code = sampleOrder.Methodic.Code,
        OrderedDate = sampleOrder.CreatedOn
      };

      sampleResultInfo.MethodicResults.Add(methodicResultInfo);
      return patientResultsInfo;
    }

    /// <summary>
    /// Starts from the order-only packet and then fills in flags and test results on its single
    /// methodic entry. For example, a Repeated result with two result sets and flags None gets the
    /// Repeat flag and two test entries. The same result sent with DoRejectOrders gets the Repeat
    /// and RejectedOrders flags and no test entries.
    /// </summary>
    private static PatientResultsInfo MakePatientResultsInfo(SampleResult result, SendResultsFlags flags)
    {
      PatientResultsInfo patientResultsInfo = MakePatientResultsInfo(result.Order);

      #region Формирование результатов
      bool addTestResult = true;
      IEnumerable<SampleResultSet> resultSets = result.SampleResultSets;
      MethodicResultInfo methodicResultInfo = patientResultsInfo.SamplesResults[0].MethodicResults[0];

      #region Если пустой результат код анализа 0 иначе любой другой код
      // Count() walks the enumerable; a null or empty set marks the methodic as having no results
      // and suppresses test entries.
      if (resultSets == null || resultSets.Count() == 0)
      {
        methodicResultInfo.Flags |= MethodicResultFlags.NoResults;
        addTestResult = false;
      }
      #endregion
      #region Если заявка отменяется коретсирующий флаг в значение метода, все результаты пустые
      if ((flags & SendResultsFlags.DoRejectOrders) == SendResultsFlags.DoRejectOrders)
      {
        addTestResult = false;
        methodicResultInfo.Flags |= MethodicResultFlags.RejectedOrders;
      }
      #endregion
      #region Если результат не старый иначе устанавливаем флаг повтора
      // The Repeat and RejectedResults flags depend only on the result status and can be set
      // alongside NoResults or RejectedOrders.
      if (result.ResultStatus == (int)ResultStatus.Repeated)
      {
        methodicResultInfo.Flags |= MethodicResultFlags.Repeat;
      }
      #endregion
      #region Если результат бракованный иначе устанавливаем флаг браковки
      if (result.ResultStatus == (int)ResultStatus.Rejected)
      {
        methodicResultInfo.Flags |= MethodicResultFlags.RejectedResults;
      }
      #endregion
      #region Если заявка не отменяется то формируем результаты
      if (addTestResult)
      {
        foreach (var resultSet in resultSets)
        {
          TestResultInfo testResultInfo = new TestResultInfo
          {
            Code = resultSet.Test.Code
          };
          // Numeric values are reparsed through DigitalTestResult and re-rendered as text. If
          // parsing yields null, the result stays unset but the unit is still sent. Enumerable
          // tests send the enum code. Any other test type adds an entry carrying only its code.
          switch ((E_ValueType)resultSet.Test.Type)
          {
            #region Численный тест
            case E_ValueType.Numeric:
              var digitalResult = CalculationLib.DigitalTestResult.Parce(resultSet.ResultValue);
              if (digitalResult != null)
              {
                testResultInfo.Result = digitalResult.ToString();
              }
              testResultInfo.Unit = resultSet.Test.Unit;
              break;
            #endregion
            #region Бинарный тест
            case E_ValueType.Binary:
              testResultInfo.Result = resultSet.ResultValue;
              break;
            #endregion
            #region Тест перечисляемый
            case E_ValueType.Enumerable:
              if (resultSet.Enum != null)
              {
                testResultInfo.Result = resultSet.Enum.Code;
              }
              break;
            #endregion
          }
          // Every result set adds exactly one test entry, whatever its type.
          methodicResultInfo.TestResults.Add(testResultInfo);
        }
      }
      #endregion
      #endregion
      return patientResultsInfo;
    }
    /// <summary>
    /// Gets видимость кнопок обмена данными с LIS
    /// </summary>
    public static Visibility LisButtonsVisibility
    {
      // Visible whenever the instance exists, even if its ASTM driver failed to start.
      get
      {
        if (driver == null)
        {
          return Visibility.Collapsed;
        }
        else
        {
          return Visibility.Visible;
        }
      }
    }
    #endregion
    #endregion
    #region LIS Driver

    #region Public members

    /// <summary>
    /// Остановка работы драйвера.
    /// </summary>
    public void Stop()
    {
      // Stops the ASTM driver before detaching the handlers, then drops it. A second call finds
      // astmDriver null and does nothing.
      if (astmDriver != null)
      {
        astmDriver.Stop();
        astmDriver.OrderReceived -= astmDriver_OrderReceived;
        astmDriver.QueryReceived -= astmDriver_QueryReceived;
        astmDriver.DeviceTaskOrderReceived -= astmDriver_DeviceTaskOrderReceived;
        astmDriver = null;
      }
    }

    /// <summary>
    /// Разрешает импортирование заявок.
    /// </summary>
    /// <returns>True, если импортирование заявок возможно</returns>
    public bool CanImportSamples()
    {
      return astmDriver != null && astmDriver.IsStarted && astmDriver.Mode == E_AstmMode.Import;
    }
    #endregion

    #region Events handling
    /// <summary>
    /// Получение ответа от LIS с набором рабочих списков
    /// </summary>
    /// <param name="deviceTaskOrderRecord">Набор рабочих списков</param>
    private void astmDriver_DeviceTaskOrderReceived(AstmDeviceTaskOrderRecord deviceTaskOrderRecord)
    {
      // The progress dialog opened by RequestDeviceTask is advanced once on arrival and once more
      // after a device task is saved, and the finally block hides it. The record is processed
      // methodic by methodic: resolve the methodic and reagent series, create the task on first
      // use, add a task methodic, then handle each patient and order under it.
      ControlLibrary.Popups.ProgressBarDialog.Value++;
      ApplicationLogger.Debug("astmDriver_DeviceTaskOrderReceived");
      if (deviceTaskOrderRecord == null)
      {
        return;
      }
      try
      {
        DeviceTask deviceTask = null;
        MethodicDescriptionLib.ColorList colorList = new MethodicDescriptionLib.ColorList();

        ApplicationLogger.Debug("deviceTaskOrderRecord.Methodics.Count = {0}", deviceTaskOrderRecord.Methodics.Count);
        foreach (var methodicOrder in deviceTaskOrderRecord.Methodics)
        {
          // The reagent code field carries the series number, and the test index field carries the
          // methodic code.
          var serieNum = methodicOrder[AstmMethodicOrderRecordFields.ReagentCode];
          var methodicCode = methodicOrder[AstmMethodicOrderRecordFields.TestIndex];
          ApplicationLogger.Debug("serieNum = {0}", serieNum);
          ApplicationLogger.Debug("methodicCode = {0}", methodicCode);
          Methodic methodic;
          ReagentSerie serie;
          // With a methodic code, the methodic is found by code and the series is searched only
          // among that methodic's series. Without a code, the series is looked up on its own and
          // the methodic is taken from it.
          if (!string.IsNullOrEmpty(methodicCode))
          {
            ApplicationLogger.Debug("by methodicCode");
            methodic = Methodic.SingleOrDefault(o => o.Code == methodicCode);
            if (methodic == null)
            {
              MessageDialog.ShowError(string.Format(Resources.ASTMERROR_InvalidDeviceTaskOrderRecord, string.Format(Resources.ASTMERROR_InvalidDeviceTaskOrderRecord_MethodicIsNotFound, methodicCode)));
              // After the error dialog, break leaves the whole loop over methodics, so later
              // methodics in the record are not processed. A device task already saved is still
              // completed after the loop.
              break;
            }
            serie = methodic.ReagentSeries.SingleOrDefault(o => o.Serie == serieNum);
            if (serie == null)
            {
              MessageDialog.ShowError(string.Format(Resources.ASTMERROR_InvalidDeviceTaskOrderRecord, string.Format(Resources.ASTMERROR_InvalidDeviceTaskOrderRecord_SerieIsNotFound, serieNum)));
              break;
            }
          }
          else
          {
            ApplicationLogger.Debug("by serieNum");
            serie = ReagentSerie.SingleOrDefault(o => o.Serie == serieNum);
            if (serie == null)
            {
              MessageDialog.ShowError(string.Format(Resources.ASTMERROR_InvalidDeviceTaskOrderRecord, string.Format(Resources.ASTMERROR_InvalidDeviceTaskOrderRecord_SerieIsNotFound, serieNum)));
              break;
            }
            methodic = serie.Methodic;
          }
          // In the series-only path this skips a series whose Methodic is null, without a message.
          if (methodic != null)
          {
            if (deviceTask == null)
            {
              // The task is created from the first resolved methodic, which supplies its
              // compatibility and device model. It is saved at once so that its Id can be given to
              // the task methodics.
              deviceTask = new DeviceTask
              {
                Name = deviceTaskOrderRecord[AstmDeviceTaskOrderRecordFields.TaskIndex],
                Status = (int)E_DeviceTaskStatus.Created,
                Compatibility = methodic.Compatibility,
                DeviceModel = methodic.DeviceModel,
              };
              // Assigns the first device whose model id matches the methodic's model; with no such
              // device, IdDevice stays unset.
              var device = Device.Find(d => d.IdModel == methodic.IdDeviceModel).ToList().FirstOrDefault();
              if (device != null)
              {
                deviceTask.IdDevice = device.Id;
              }
              deviceTask.Save();
            }
            var deviceTaskMethodic = new DeviceTaskMethodic();
            // The first reaction mix of the methodic, if any, is used for every position created
            // under this methodic.
            var reactionMix = methodic.ReactionMixes.FirstOrDefault();
            deviceTaskMethodic.IdMethodic = methodic.Id;
            deviceTaskMethodic.IdTask = deviceTask.Id;
            deviceTaskMethodic.IdSerie = serie.Id;
            // A new ColorList is made per record, so the methodics of one task take successive
            // backgrounds from the start of the list.
            deviceTaskMethodic.Color = colorList.GetNextBackground().Key.ToString();
            deviceTaskMethodic.Save();
            foreach (var patientOrder in methodicOrder.AstmPatientRecords)
            {
              Patient patient = null;
              // The reference identifier holds the local patient Id and the patient identifier
              // holds the LIS id, matching the way SendSampleResults writes them.
              var patientIdentifier = patientOrder[AstmPatientRecordFields.ReferenceIdentifier];
              var patientLisIdentifier = patientOrder[AstmPatientRecordFields.PatientIdentifier];
              if (!String.IsNullOrEmpty(patientIdentifier))
              {
                long patientId;
                /// Если идентификатор пациента может быть 
                /// конверитрован в число то пытаемся найти пациента по этому идентификатору
                if (Int64.TryParse(patientIdentifier, out patientId))
                {
                  patient = Patient.SingleOrDefault(o => o.Id == patientId);
                  if (patient == null)
                  {
                    ApplicationLogger.Debug("Patient with identifier {0} not found", patientIdentifier);
                  }
                }
                else
                {
                  ApplicationLogger.Debug("Patient identifier {0} can not be converted to long", patientIdentifier);
                }
              }
              else if (!string.IsNullOrEmpty(patientLisIdentifier))
              {
                // Several patients with the same LIS id leave patient null. No match creates and
                // saves a new patient carrying that LIS id, which astmDriver_OrderReceived does
                // not do.
                var patients = Patient.Find(o => o.LisId == patientLisIdentifier);
                if (patients.Count == 1)
                {
                  patient = patients.First();
                }
                else if (patients.Count > 1)
                {
                  ApplicationLogger.Debug("{0} patients with LIS identifier {1} was found", patients.Count, patientLisIdentifier);
                }
                else
                {
                  ApplicationLogger.Debug("Patient with LIS identifier {0} not found", patientLisIdentifier);
                  patient = new Patient { LisId = patientLisIdentifier };
                  patient.Save();
                }
              }
              foreach (var orderRecord in patientOrder.Orders)
              {
                // The sample id field must have at least two '^'-separated parts, otherwise the
                // order is skipped. For example, "control^C1" names the control reagent C1, while
                // "x^AB1234" is an ordinary sample with id AB1234.
                var authNumber = orderRecord[AstmOrderRecordFields.SampleID];
                if (!String.IsNullOrEmpty(authNumber))
                {
                  var authNumbers = authNumber.Split('^');
                  if (authNumbers.Length > 1)
                  {
                    var isControlSample = authNumbers[0] == "control";
                    var sampleId = authNumbers[1];
                    if (isControlSample)
                    {
                      // A control is matched against the reagent's designation or name among the
                      // methodic's reagents; if there is no match, nothing is created.
                      var reagent = methodic.Reagents.FirstOrDefault(o => (o.Designation == sampleId) || (o.Name == sampleId));
                      if (reagent != null)
                      {
                        // The instrument section field carries the rotor position. A control
                        // position is created only when that field parses as an integer, and each
                        // control gets its own new ReagentRepeat.
                        var repeatNum = orderRecord[AstmOrderRecordFields.InstrumentSection_2];
                        int pos = 0;
                        if (!string.IsNullOrEmpty(repeatNum) && Int32.TryParse(repeatNum, out pos))
                        {
                          var reps = new ReagentRepeat { IdReagent = reagent.Id };
                          reps.Save();
                          var taskMethodicPosition = new DeviceTaskMethodicPosition
                          {
                            IdReagentRepeat = reps.Id,
                            PositionNum = pos,
                            IdReactionMix = reactionMix == null ? (long?)null : reactionMix.Id,
                            IdTaskMethodic = deviceTaskMethodic.Id,
                            Color = System.Windows.Media.Colors.LightGreen.ToString()
                          };
                          taskMethodicPosition.Save();
                        }
                      }
                    }
                    else
                    {
                      string localPrefix, localSuffix, localNumber;
                      SplitSampleId(sampleId, out localPrefix, out localSuffix, out localNumber);
                      var samplingDate = AstmDriver.ConvertDateFromAstmFormat(orderRecord[AstmOrderRecordFields.SpecimenCollectionDateAndTime]);
                      var sample = FindOrCreateSample(localPrefix, localSuffix, localNumber, samplingDate);
                      // Only a newly created sample receives the biomaterial, id parts, sampling
                      // date, sender fields and patient. For an existing sample, its own patient
                      // is adopted when none was resolved from the record.
                      if (sample.IsNew())
                      {
                        var biomaterialCode = orderRecord[AstmOrderRecordFields.SpecimenDescriptor];
                        var biomaterial = Biomaterial.SingleOrDefault(o => o.Code == biomaterialCode);
                        if (biomaterial != null)
                        {
                          sample.IdBiomaterial = biomaterial.Id;
                        }
                        else
                        {
                          ApplicationLogger.Debug("Biomaterial with code {0} not found", biomaterialCode);
                        }
                        sample.Prefix = localPrefix;
                        sample.Suffix = localSuffix;
                        sample.Number = localNumber;
                        if (samplingDate.HasValue)
                        {
                          sample.SamplingDate = samplingDate.Value;
                        }
                        sample.SenderInfo = orderRecord[AstmOrderRecordFields.SpecimenCollectorID];
                        // The specimen-received field carries the sender organization, and
                        // MakePatientResultsInfo sends it back in the same field.
                        sample.SenderOrganization = orderRecord[AstmOrderRecordFields.SpecimenReceivedDateAndTime];
                        if (patient != null)
                        {
                          sample.IdPatient = patient.Id;
                        }
                      }
                      else if (patient == null)
                      {
                        patient = sample.Patient;
                      }
                      // Saved in both cases, so a new sample gets its Id here before orders refer
                      // to it.
                      sample.Save();
                      var sampleOrderOrderedDate = AstmDriver.ConvertDateFromAstmFormat(orderRecord[AstmOrderRecordFields.OrderDateAndTime]);
                      // An order with the same methodic, sample and creation time already exists,
                      // so neither an order nor a position is created. With no ordered date there
                      // is no duplicate check, and every delivery creates a new order.
                      if (sampleOrderOrderedDate.HasValue && SampleOrder.Exists(o => o.IdMethodic == methodic.Id && o.IdSample == sample.Id && o.CreatedOn == sampleOrderOrderedDate.Value))
                      {
                        continue;
                      }
                      /// Если сказано, что проба из обсследовательской крови, а такой нет в методике 
                      /// то не создаётся заявка и результат не отображается во вкладке проб
                      /// но запись присутствует в журнале
                      if (sample.Biomaterial != null)
                      {
                        /// Проверяем нужный ли биоматериал задан в методике
                        var idBiomaterial = sample.IdBiomaterial;
                        // A biomaterial passes if the methodic lists either the default
                        // biomaterial or the sample's own. A sample with no biomaterial always
                        // passes.
                        if (methodic.MethodicBiomaterials.FirstOrDefault(o => o.IdBiomaterial == Sample.DefaultIdBiomaterial) == null && methodic.MethodicBiomaterials.FirstOrDefault(o => o.IdBiomaterial == idBiomaterial) == null)
                        {
                          ApplicationLogger.Debug("Biomaterial \"{0}\" is not allowed for methodic \"{1}\"", sample.Biomaterial.Name, methodic.Name);
                          continue;
                        }
                      }
                      // The order is tied to this task methodic and accepted at once. The facility
                      // field is stored as LisUserField and returned to the LIS in the same field
                      // with results.
                      var sampleOrder = new SampleOrder
                      {
                        IdMethodic = methodic.Id,
                        IdSample = sample.Id,
                        IdTaskMethodic = deviceTaskMethodic.Id,
                        Status = (int)OrderStatus.Accepted,
                        LisUserField = orderRecord[AstmOrderRecordFields.DemoOrderFacility]
                      };

                      if (sampleOrderOrderedDate.HasValue)
                      {
                        sampleOrder.CreatedOn = sampleOrderOrderedDate.Value;
                      }
                      sampleOrder.Save();
                      var repeatNum = orderRecord[AstmOrderRecordFields.InstrumentSection_2];
                      int pos;
                      // A rotor position is created only when the position field parses as an
                      // integer; otherwise the order exists without a place on the rotor.
                      if (!string.IsNullOrEmpty(repeatNum) && Int32.TryParse(repeatNum, out pos))
                      {
                        var taskMethodicPosition = new DeviceTaskMethodicPosition
                        {
                          IdSample = sample.Id,
                          IdReactionMix = reactionMix == null ? (long?)null : reactionMix.Id,
                          IdTaskMethodic = deviceTaskMethodic.Id,
                          PositionNum = pos,
                          Color = System.Windows.Media.Colors.LightGreen.ToString()
                        };
                        taskMethodicPosition.Save();
                      }
                    }
                  }
                }
              }
              // The patient is updated once after all of its orders. The name is stored as
              // surname, name and second surname joined by spaces. For example, surname S, name N
              // and an empty second surname give "S N ", which MakePatientResultsInfo splits back
              // into three parts with an empty last one.
              if (patient != null)
              {
                if (!string.IsNullOrEmpty(patientLisIdentifier))
                {
                  patient.LisId = patientLisIdentifier;
                }
                if (!string.IsNullOrEmpty(patientOrder.Name) || !string.IsNullOrEmpty(patientOrder.Surname) || !string.IsNullOrEmpty(patientOrder.SecondSurname))
                {
                  patient.Info = string.Format("{0} {1} {2}", patientOrder.Surname, patientOrder.Name, patientOrder.SecondSurname);
                }
                // Sex is always overwritten: "M" and "F" map to male and female, and any other
                // value, including a missing one, to Undefined.
                patient.Sex = patientOrder[AstmPatientRecordFields.Sex] == "M" ? (int)Sex.Male : patientOrder[AstmPatientRecordFields.Sex] == "F" ? (int)Sex.Female : (int)Sex.Undefined;
                var dateTime = AstmDriver.ConvertDateFromAstmFormat(patientOrder[AstmPatientRecordFields.BirthDateAndTime]);
                if (dateTime.HasValue)
                {
                  patient.Birthday = dateTime;
                }
                patient.Save();
              }
            }
          }
        }
        // Runs only if at least one methodic produced a task. The rotor index becomes the position
        // of the first unit named "72-луночный ротор"; with no such unit it stays unchanged. The
        // task is then saved, the task list refreshed and the LIS told that the rotor is busy.
        if (deviceTask != null)
        {
          ///Вытаскиваем модель аппарата для того чтобы определить раму с индексом, таким как ротор  - 72 луночный ротор
          var deviceModel = App.GetDeviceModel(deviceTask.DeviceModel.Name, false);
          for (int i = 0; i < deviceModel.Units.Length; i++)
          {
            if (deviceModel.Units[i].Name == "72-луночный ротор")
            {
              deviceTask.RotorIndex = i;
              break;
            }
          }
          deviceTask.Save();
          ControlLibrary.Popups.ProgressBarDialog.Value++;
          App.EventsManager.RefreshTaskList();
          // The busy notice is sent only when IsSendToLisLogs is set, because it goes through
          // SendRotorInfoToLis.
          SendRotorInfoToLis(AstmRotorInfoCodes.ROTOR_IS_BUSY, InternalDataExchangeHelper.PackDeviceTaskResults(deviceTask.Name, DateTime.Now));
        }
        else
        {
          ApplicationLogger.Debug("deviceTaskOrderRecord is empty");
        }
      }
      catch (Exception ex)
      {
        // Entities saved before the exception stay in the database; the error is logged and its
        // message shown inside the invalid-record text.
        ApplicationLogger.Log(ex);
        MessageDialog.ShowError(string.Format(Resources.ASTMERROR_InvalidDeviceTaskOrderRecord, ex.Message));
      }
      finally
      {
        ControlLibrary.Popups.ProgressBarDialog.Hide();
      }
    }

    /// <summary>
    /// Обработка полученного запроса к драйверу.
    /// </summary>
    /// <param name="queryRecord">AstmQueryRecord запроса</param>
    private void astmDriver_QueryReceived(AstmQueryRecord queryRecord)
    {
      // Acts only when both the patient id list and the sample id fields are filled. The sample id
      // field must split on '^' into at least three parts with an empty third part. For example,
      // "^^" qualifies and "A^B^C" is ignored without any reply.
      if (!string.IsNullOrEmpty(queryRecord[AstmQueryRecordFields.Pid3PatientIdList]) && !string.IsNullOrEmpty(queryRecord[AstmQueryRecordFields.PidStarStarSampleId]))
      {
        string[] fullSampleId = queryRecord[AstmQueryRecordFields.PidStarStarSampleId].Split('^');
        if (fullSampleId.Length >= 3 && string.IsNullOrEmpty(fullSampleId[2]))
        {
          try
          {
            // The patient id list value is what is passed as the sample identifier, and the
            // query's date field is used as the sampling date.
            var patientRecord = GetSampleResults(queryRecord[AstmQueryRecordFields.Pid3PatientIdList], AstmDriver.ConvertDateFromAstmFormat(queryRecord[AstmQueryRecordFields.PidStarStarDate]), fullSampleId[2]);
            if (patientRecord != null)
            {
              // A found packet is sent flagged as an answer to a query; no packet yields an empty
              // reply. An exception is only logged, and no reply is sent.
              SendSampleResults(patientRecord, true);
            }
            else
            {
              astmDriver.SendEmptyReplyForQuery(queryRecord);
            }
          }
          catch (Exception ex)
          {
            ApplicationLogger.Log(ex);
          }
        }
      }
    }

    /// <summary>
    /// Обработка полученного пакета с заявками.
    /// </summary>
    /// <param name="patientOrder">Набор заявок</param>
    private void astmDriver_OrderReceived(AstmPatientRecord patientOrder)
    {
      // Every sample in the packet ends up with a patient: one resolved from the identifiers, else
      // the existing sample's patient, else a new blank patient. A new blank patient is saved once
      // and reused for the remaining orders. The patient's details are updated after all orders,
      // and the sample list is refreshed.
      try
      {
        if (patientOrder != null)
        {
          Patient patient = null;
          var patientIdentifier = patientOrder[AstmPatientRecordFields.ReferenceIdentifier];
          var patientLisIdentifier = patientOrder[AstmPatientRecordFields.PatientIdentifier];

          if (!string.IsNullOrEmpty(patientIdentifier))
          {
            long patientId;
            if (Int64.TryParse(patientIdentifier, out patientId))
            {
              patient = Patient.SingleOrNew(o => o.Id == patientId);
              if (patient == null)
              {
                ApplicationLogger.Debug("Patient with identifier {0} not found", patientIdentifier);
              }
            }
            else
            {
              ApplicationLogger.Debug("Patient identifier {0} can not be converted to long", patientIdentifier);
            }
          }
          else if (!string.IsNullOrEmpty(patientLisIdentifier))
          {
            // Here an unknown or ambiguous LIS id leaves patient null, and a blank patient is
            // created further down when the first sample needs one.
            var patients = Patient.Find(o => o.LisId == patientLisIdentifier);
            if (patients.Count == 1)
            {
              patient = patients.First();
            }
            else if (patients.Count > 1)
            {
              ApplicationLogger.Debug("{0} patients with LIS identifier {1} was found", patients.Count, patientLisIdentifier);
            }
            else
            {
              ApplicationLogger.Debug("Patient with LIS identifier {0} not found", patientLisIdentifier);
            }
          }
          foreach (var orderRecord in patientOrder.Orders)
          {
            var sampleId = orderRecord[AstmOrderRecordFields.SampleID];
            if (!string.IsNullOrEmpty(sampleId))
            {
              string lPrefix, lSuffix, lNumber;
              SplitSampleId(sampleId, out lPrefix, out lSuffix, out lNumber);
              var samplingDate = AstmDriver.ConvertDateFromAstmFormat(orderRecord[AstmOrderRecordFields.SpecimenCollectionDateAndTime]);
              var sample = FindOrCreateSample(lPrefix, lSuffix, lNumber, samplingDate);
              // Only a new sample gets the biomaterial, id parts, date and sender fields. An
              // existing sample keeps them, but its patient link is still overwritten below.
              if (sample.IsNew())
              {
                var biomaterialCode = orderRecord[AstmOrderRecordFields.SpecimenDescriptor];
                var biomaterial = Biomaterial.SingleOrDefault(o => o.Code == biomaterialCode);
                if (biomaterial != null)
                {
                  sample.IdBiomaterial = biomaterial.Id;
                }
                else
                {
                  ApplicationLogger.Debug("Biomaterial with code {0} not found", biomaterialCode);
                }
                sample.Prefix = lPrefix;
                sample.Suffix = lSuffix;
                sample.Number = lNumber;
                if (samplingDate.HasValue)
                {
                  sample.SamplingDate = samplingDate.Value;
                }
                sample.SenderInfo = orderRecord[AstmOrderRecordFields.SpecimenCollectorID];
                sample.SenderOrganization = orderRecord[AstmOrderRecordFields.SpecimenReceivedDateAndTime];
              }
              else if (patient == null)
              {
                patient = sample.Patient;
              }
              if (patient == null)
              {
                patient = new Patient();
                patient.Save();
              }
              // Assigned for new and existing samples alike, so a resolved patient replaces the
              // one an existing sample had.
              sample.IdPatient = patient.Id;
              sample.Save();
              // Each order record's test code selects the methodic. An unknown code only logs, but
              // the sample and patient changes above are already saved.
              var testCode = orderRecord.TestCode;
              var orderedDate = AstmDriver.ConvertDateFromAstmFormat(orderRecord[AstmOrderRecordFields.OrderDateAndTime]);
              var methodic = Methodic.SingleOrDefault(o => o.Code == testCode);
              if (methodic != null)
              {
                // Same duplicate rule as for device tasks: the methodic, sample and creation time
                // must all match, and it applies only when an ordered date is present.
                if (orderedDate.HasValue && SampleOrder.Exists(o => o.IdMethodic == methodic.Id && o.IdSample == sample.Id && o.CreatedOn == orderedDate.Value))
                {
                  continue;
                }
                /// Если сказано, что проба из обсследовательской крови, а такой нет в методике 
                /// то не создаётся заявка и результат не отображается во вкладке проб
                /// но запись присутствует в журнале
                if (sample.Biomaterial != null)
                {
                  /// Проверяем нужный ли биоматериал задан в методике
                  var idBiomaterial = sample.IdBiomaterial;
                  if (methodic.MethodicBiomaterials.FirstOrDefault(o => o.IdBiomaterial == Sample.DefaultIdBiomaterial) == null && methodic.MethodicBiomaterials.FirstOrDefault(o => o.IdBiomaterial == idBiomaterial) == null)
                  {
                    ApplicationLogger.Debug("Biomaterial \"{0}\" is not allowed for methodic \"{1}\"", sample.Biomaterial.Name, methodic.Name);
                    continue;
                  }
                }
                var sampleOrder = new SampleOrder
                {
                  IdMethodic = methodic.Id,
                  IdSample = sample.Id,
                  Status = (int)OrderStatus.Accepted,
                  LisUserField = orderRecord[AstmOrderRecordFields.DemoOrderFacility]
                };
                if (orderedDate.HasValue)
                {
                  sampleOrder.CreatedOn = orderedDate.Value;
                }
                sampleOrder.Save();
              }
              else
              {
                ApplicationLogger.Debug("Methodic with code {0} not found", testCode);
              }
            }
          }
          if (patient != null)
          {
            if (!string.IsNullOrEmpty(patientLisIdentifier))
            {
              patient.LisId = patientLisIdentifier;
            }
            if (!string.IsNullOrEmpty(patientOrder.Name) || !string.IsNullOrEmpty(patientOrder.Surname) || !string.IsNullOrEmpty(patientOrder.SecondSurname))
            {
              patient.Info = string.Format("{0} {1} {2}", patientOrder.Surname, patientOrder.Name, patientOrder.SecondSurname);
            }
            // "M" maps to male, "F" to female, and anything else, including no value, to
            // Undefined, replacing the stored sex.
            if (patientOrder[AstmPatientRecordFields.Sex] == "M")
            {
              patient.Sex = (int)Sex.Male;
            }
            else
            {
              patient.Sex = patientOrder[AstmPatientRecordFields.Sex] == "F" ? (int)Sex.Female : (int)Sex.Undefined;
            }
            var dateTime = AstmDriver.ConvertDateFromAstmFormat(patientOrder[AstmPatientRecordFields.BirthDateAndTime]);
            if (dateTime.HasValue)
            {
              patient.Birthday = dateTime;
            }
            patient.Save();
          }
          // Refreshes the sample views once per packet, after all of its orders and the patient
          // are saved.
          App.EventsManager.RefreshSamples(this);
        }
      }
      catch (Exception ex)
      {
        // Exceptions are wrapped in UnknownException; this handler writes nothing to
        // ApplicationLogger.
        new UnknownException(ex);
      }
    }

    /// <summary>
    /// Поиск или создание пробирки.
    /// </summary>
    /// <param name="prefix">Префикс</param>
    /// <param name="suffix">Суфикс</param>
    /// <param name="number">Номер</param>
    /// <param name="samplingDate">Дата создания</param>
    /// <returns>Найденная пробирка</returns>
    protected Sample FindOrCreateSample(string prefix, string suffix, string number, DateTime? samplingDate)
    {
      // When FindSample returns null, a new unsaved Sample carrying only the id parts is returned;
      // callers tell the cases apart with IsNew() and save it themselves.
      Sample sample = FindSample(prefix, suffix, number, samplingDate);
      if (sample == null)
      {
        sample = new Sample
        {
          Prefix = prefix,
          Suffix = suffix,
          Number = number
        };
      }
      return sample;
    }

    /// <summary>
    /// Поиск образца.
    /// </summary>
    /// <param name="sampleId">Идентификатор образца.</param>
    /// <param name="samplingDate">Дата образца.</param>
    /// <returns>Найденный образец.</returns>
    protected Sample FindSample(string sampleId, DateTime? samplingDate)
    {
      // Applies the same prefix and suffix split as incoming orders, so a query id finds samples
      // stored from received orders.
      string prefix, suffix, number;
      SplitSampleId(sampleId, out prefix, out suffix, out number);
      return FindSample(prefix, suffix, number, samplingDate);
    }

    /// <summary>
    /// Поиск образца.
    /// </summary>
    /// <param name="prefix">Префикс.</param>
    /// <param name="suffix">Суффикс.</param>
    /// <param name="number">Номер.</param>
    /// <param name="samplingDate">Дата образца.</param>
    /// <returns>Найденный образец.</returns>
    protected Sample FindSample(string prefix, string suffix, string number, DateTime? samplingDate)
    {
      Sample sample = null;
      // With a sampling date, all four fields must match. Without one, the match with the latest
      // sampling date wins. For example, with the same prefix, number and suffix on days 1 and 3,
      // the day-3 sample is returned. No match gives null.
      if (samplingDate.HasValue)
      {
        sample = Sample.SingleOrNew(o => o.Prefix == prefix && o.Number == number && o.Suffix == suffix && o.SamplingDate == samplingDate.Value);
      }
      else
      {
        var samples = Sample.Find(o => o.Prefix == prefix && o.Number == number && o.Suffix == suffix);
        if (samples.Count > 0)
        {
          foreach (var s in samples)
          {
            // The comparison is strict, so among matches with equal dates the first one enumerated
            // is kept.
            if (sample == null || s.SamplingDate > sample.SamplingDate)
            {
              sample = s;
            }
          }
        }
      }
      return sample;
    }

    /// <summary>
    /// The prefix is cut only when the id is strictly longer than the prefix length, and the suffix
    /// only when the remainder is strictly longer than the suffix length; the rest is the number.
    /// For example, with prefix length 2 and suffix length 1, "AB1234C" gives "AB", "C" and "1234",
    /// while "AB" gives an empty prefix and number "AB".
    /// </summary>
    protected void SplitSampleId(string id, out string prefix, out string suffix, out string number)
    {
      string locId = string.Copy(id);
      suffix = "";
      prefix = "";
      if (Settings.Default.UsePrefix)
      {
        if (locId.Length > Settings.Default.SamplePrefixLen)
        {
          prefix = locId.Substring(0, Settings.Default.SamplePrefixLen);
          locId = locId.Remove(0, Settings.Default.SamplePrefixLen);
        }
      }
      if (Settings.Default.UseSuffix)
      {
        if (locId.Length > Settings.Default.SamplePostfixLen)
        {
          suffix = locId.Substring(locId.Length - Settings.Default.SamplePostfixLen);
          locId = locId.Remove(locId.Length - Settings.Default.SamplePostfixLen);
        }
      }
      number = locId;
    }

    /// <summary>
    /// Отправка результата в LIS.
    /// </summary>
    /// <param name="sampleResult">Результат.</param>
    private void SendSampleResults(SampleResult sampleResult)
    {
      // Successful results are always sent. Repeated results are sent only with
      // IsSendToLisOldResults and rejected results only with IsSendToLisRejectedResults. Any other
      // status sends nothing.
      if (sampleResult.ResultStatus == (int)ResultStatus.Successful ||
          (sampleResult.ResultStatus == (int)ResultStatus.Repeated && Settings.Default.IsSendToLisOldResults) ||
          (sampleResult.ResultStatus == (int)ResultStatus.Rejected && Settings.Default.IsSendToLisRejectedResults))
      {
        SendSampleResults(sampleResult, SendResultsFlags.None, false);
      }
    }

    /// <summary>
    /// Отправка результатов в LIS.
    /// </summary>
    /// <param name="sampleResult">Результат</param>
    /// <param name="flags">Флаги</param>
    /// <param name="isAnswerForQuery">Результат является ответом на запрос от LIS</param>
    private void SendSampleResults(SampleResult sampleResult, SendResultsFlags flags, bool isAnswerForQuery)
    {
      SendSampleResults(MakePatientResultsInfo(sampleResult, flags), isAnswerForQuery);
    }

    /// <summary>
    /// Отправка результатов в LIS.
    /// </summary>
    /// <param name="patientResultsInfo">Пакет ASTM результата</param>
    /// <param name="isAnswerForQuery">Результат является ответом на запрос от LIS</param>
    private void SendSampleResults(PatientResultsInfo patientResultsInfo, bool isAnswerForQuery)
    {
      // Builds one patient record, with one order record for each methodic entry of each sample,
      // and sends them in a single call. Nothing happens when the ASTM driver is not present.
      if (astmDriver != null)
      {
        ApplicationLogger.Log("SendSampleResults (isAnswerForQuery = {0})", isAnswerForQuery);
        List<AstmPatientRecord> patientRecords = new List<AstmPatientRecord>();
        AstmPatientRecord patientRecord = new AstmPatientRecord();
        // The name parts are joined with '^', giving for example "S^N^" when the second surname is
        // empty.
        patientRecord[AstmPatientRecordFields.PatientName] = string.Format("{0}^{1}^{2}", patientResultsInfo.PatientSurname, patientResultsInfo.PatientName, patientResultsInfo.PatientSecondSurname);
        ApplicationLogger.Log("patientRecord[AstmPatientRecordFields.PatientName] = {0})", patientRecord[AstmPatientRecordFields.PatientName]);
        patientRecord[AstmPatientRecordFields.ReferenceIdentifier] = patientResultsInfo.PatientIdentifier;
        patientRecord[AstmPatientRecordFields.PatientIdentifier] = patientResultsInfo.PatientLisIdentifier;
        if (patientResultsInfo.PatientBirthdate.HasValue)
        {
          patientRecord[AstmPatientRecordFields.BirthDateAndTime] = AstmDriver.ConvertDateToAstmFormat(patientResultsInfo.PatientBirthdate);
        }
        // Unknown sex leaves the field unset.
        switch (patientResultsInfo.PatientSex)
        {
          case PatientSex.Male:
            patientRecord[AstmPatientRecordFields.Sex] = "M";
            break;
          case PatientSex.Female:
            patientRecord[AstmPatientRecordFields.Sex] = "F";
            break;
        }
        patientRecords.Add(patientRecord);
        patientRecord.Orders = new List<AstmOrderRecord>();
        ApplicationLogger.Log("patientResultsInfo.SamplesResults.Count = {0})", patientResultsInfo.SamplesResults.Count);
        foreach (var sampleResultInfo in patientResultsInfo.SamplesResults)
        {
          foreach (var methodicResult in sampleResultInfo.MethodicResults)
          {
            AstmOrderRecord orderRecord = new AstmOrderRecord();
            orderRecord[AstmOrderRecordFields.SampleID] = sampleResultInfo.SampleId;
            // The methodic code goes into the fourth component of the universal test id, for
            // example "^^^M1".
            orderRecord[AstmOrderRecordFields.UniversalTestID] = string.Format("^^^{0}", methodicResult.Code);
            orderRecord[AstmOrderRecordFields.SpecimenCollectionDateAndTime] = AstmDriver.ConvertDateToAstmFormat(sampleResultInfo.SamplingDate);
            orderRecord[AstmOrderRecordFields.SpecimenCollectorID] = sampleResultInfo.SenderInfo;
            orderRecord[AstmOrderRecordFields.SpecimenReceivedDateAndTime] = sampleResultInfo.SenderOrganization;
            orderRecord[AstmOrderRecordFields.DemoOrderFacility] = sampleResultInfo.UserField;
            orderRecord[AstmOrderRecordFields.OrderDateAndTime] = AstmDriver.ConvertDateTimeToAstmFormat(methodicResult.OrderedDate);
            // Every report starts as NotFinal; the query, cancellation, no-results, rejected and
            // repeat markers are OR-ed onto it below.
            ReportTypes reportTypes = ReportTypes.NotFinal;

            if (isAnswerForQuery)
            {
              reportTypes = reportTypes | ReportTypes.IsAnswerToAQuery;
            }

            patientRecord.Orders.Add(orderRecord);
            bool addResults = true;

            #region Если заявка отменена
            // A rejected order or an order without results carries no result records; Results is
            // then not assigned at all.
            if ((methodicResult.Flags & MethodicResultFlags.RejectedOrders) == MethodicResultFlags.RejectedOrders)
            {
              reportTypes = reportTypes | ReportTypes.CancelledAnalyze;
              addResults = false;
            }
            #endregion
            #region Если нет результатов
            if ((methodicResult.Flags & MethodicResultFlags.NoResults) == MethodicResultFlags.NoResults)
            {
              reportTypes = reportTypes | ReportTypes.NoResults;
              addResults = false;
            }
            #endregion
            #region Если результат браок
            if ((methodicResult.Flags & MethodicResultFlags.RejectedResults) == MethodicResultFlags.RejectedResults)
            {
              reportTypes = reportTypes | ReportTypes.RejectedResults;
            }
            #endregion
            #region Если результат повторный
            if ((methodicResult.Flags & MethodicResultFlags.Repeat) == MethodicResultFlags.Repeat)
            {
              reportTypes = reportTypes | ReportTypes.Repeat;
            }
            #endregion
            #region Формирование результатов
            // When results are sent, each test becomes one result record with status "F". Its
            // index names the methodic and test, for example "^^^M1^T2" for methodic M1 and test
            // T2.
            if (addResults)
            {
              orderRecord.Results = new List<AstmResultRecord>();
              foreach (var testResult in methodicResult.TestResults)
              {
                AstmResultRecord resultRecord = new AstmResultRecord();
                resultRecord[AstmResultRecordFields.Index] = string.Format("^^^{0}^{1}", methodicResult.Code, testResult.Code);
                resultRecord[AstmResultRecordFields.Result] = testResult.Result;
                resultRecord[AstmResultRecordFields.Units] = testResult.Unit;
                resultRecord[AstmResultRecordFields.Operator] = methodicResult.OperatorCode;
                resultRecord[AstmResultRecordFields.StatusRecord] = "F";
                orderRecord.Results.Add(resultRecord);
              }
            }
            #endregion
            // The report types are written only after all flags are combined, and the converter
            // renders the combined value as the field text.
            orderRecord[AstmOrderRecordFields.ReportTypes] = new ReportTypesConverter().ConvertToString(reportTypes);
          }
        }

        astmDriver.SendResults(patientRecords);
      }
    }
    #endregion
    #endregion

    #region Public Methods
    /// <summary>
    /// Запрос заявки от LIS.
    /// </summary>
    /// <param name="barcode">Штрихкод пробирки</param>
    public string RequestSample(string barcode)
    {
      // Always returns null; a request is sent only when the ASTM driver exists.
      if (astmDriver != null)
      {
        astmDriver.RequestSample(barcode);
      }
      return null;
    }
    /// <summary>
    /// Запрос рабочего списка от LIS
    /// </summary>
    /// <param name="barcode">Штрихкод бланка рабочего списка</param>
    /// <returns></returns>
    public string RequestDeviceTask(string barcode)
    {
      if (astmDriver != null && astmDriver.IsStarted)
      {
        // Opens the progress dialog before asking for the work list.
        // astmDriver_DeviceTaskOrderReceived advances it and hides it, and it is also hidden when
        // the driver stops. Nothing is shown or sent when the driver is not started.
        ControlLibrary.Popups.ProgressBarDialog.Show(1, 3);
        astmDriver.RequestDeviceTask(barcode);
      }

      return null;
    }
    public string SendRotorInfo(AstmRotorInfoCodes code, string content)
    {
      // Sent only when the driver is started; the return value is always null.
      if (astmDriver != null && astmDriver.IsStarted)
      {
        astmDriver.SendRotorInfo(code, content);
      }

      return null;
    }

    public void RequestAllSamples()
    {
      if (astmDriver != null)
      {
        astmDriver.RequestAllSamples();
      }
    }

    public static bool CanRequestDeviceTaskFromLis()
    {
      // Same condition as CanImportSamplesFromLis: the driver must be started in Import mode.
      return driver != null && driver.CanImportSamples();
    }

    public static void RequestDeviceTaskFromLis(string number)
    {
      if (driver != null)
      {
        driver.RequestDeviceTask(number);
      }
    }
    public static void SendRotorInfoToLis(AstmRotorInfoCodes code, string content)
    {
      // Rotor notices are sent only when IsSendToLisLogs is set and an instance exists.
      if (Settings.Default.IsSendToLisLogs && driver != null)
      {
        driver.SendRotorInfo(code, content);
      }
    }

    /// <summary>
    /// Finds the sample and builds a packet from the first of its orders only. A processed order
    /// with a successful result gives a full result packet. Any other order gives the order-only
    /// packet with no test results. No sample, no orders or an exception gives null.
    /// </summary>
    public PatientResultsInfo GetSampleResults(string sampleId, DateTime? samplingDate, string methodicCode)
    {
      try
      {
        var sample = FindSample(sampleId, samplingDate);
        if (sample != null)
        {
          // Loads the orders joined to this sample's row; no ordering is given, so which order
          // comes first depends on what the query returns.
          var orders = new SubSonic.Query.Select(new DataAccess.Entities.ROTOR_DB_dboDB().Provider).From<SampleOrder>()
                  .InnerJoin<Sample>(SampleOrdersTable.IdSampleColumn, SamplesTable.IdColumn)
                  .Where(SamplesTable.TableName + "." + SamplesTable.IdColumn).IsEqualTo(sample.Id)
                  .ToList<SampleOrder>();
          if (orders.Count > 0)
          {
            foreach (var order in orders)
            {
              if (order.Status == (int)OrderStatus.Processed)
              {
                var result = order.SampleResults.FirstOrDefault(o => o.ResultStatus == (int)ResultStatus.Successful);
                if (result != null)
                {
                  return MakePatientResultsInfo(result, SendResultsFlags.None);
                }
                else
                {
                  return MakePatientResultsInfo(order);
                }
              }
              else
              {
                return MakePatientResultsInfo(order);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        ApplicationLogger.Log(ex);
      }
      return null;
    }
    /// <summary>
    /// разрешает импорт заявок с LIMS сервера
    /// </summary>
    /// <returns>возвращает право импорта заявок</returns>
    public static bool CanImportTaskFromLims()
    {
      return driver != null && driver.CanImportLIMSTask();
    }
    /// <summary>
    /// разрешает импорт заявок с LIMS сервера
    /// </summary>
    /// <returns>возвращает право импорта заявок</returns>
    private bool CanImportLIMSTask()
    {
      // Unlike CanImportSamples, this accepts any started mode except None.
      return astmDriver != null && astmDriver.IsStarted && astmDriver.Mode != E_AstmMode.None;
    }
    #endregion
    #region Nested types
    /// <summary>
    /// DoRejectOrders makes the result packet mark the order as rejected and leave out its test
    /// results.
    /// </summary>
    [Flags]
    private enum SendResultsFlags
    {
      None = 0,
      DoRejectOrders = 1
    }
    #endregion
  }
}
