using System.Collections.Concurrent;

namespace braneLix
{

	/// <summary>
	/// Kinds mostly come in Request and Response pairs, followed by one Event per subscription.
	/// </summary>
	public enum KktMessageKind
	{
		RequestGetEcrInfo,
		ResponseGetEcrInfo,
		RequestConnect,
		ResponseConnect,
		RequestDisconnect,
		ResponseDisconnect,
		RequestEncrypt,
		ResponseEncrypt,
		RequestDecrypt,
		ResponseDecrypt,

		RequestUpdateSetting,
		ResponseUpdateSetting,

		RequestSetImcPermis,
		ResponseSetImcPermis,

		RequestSubscribeImcPermission,
		ResponseSubscribeImcPermission,

		RequestSubscribeToImcLocal,
		ResponseSubscribeToImcLocal,

		RequestSubscribeToImcOnline,
		ResponseSubscribeToImcOnline,

		RequestSubscribeToReceiptData,
		ResponseSubscribeToReceiptData,

		RequestSubscribeToCashierRegistration,
		ResponseSubscribeToCashierRegistration,

		RequestSubscribeToIsmNotice,
		ResponseSubscribeToIsmNotice,

		RequestSubscribeToSettings,
		ResponseSubscribeToSettings,

		RequestSubscribeToEcrErrors,
		ResponseSubscribeToEcrErrors,

		RequestSubscribeToShiftOpening,
		ResponseSubscribeToShiftOpening,

		RequestSubscribeToShiftClosing,
		ResponseSubscribeToShiftClosing,

		/// <summary>
		/// Event kinds follow the subscription pairs in the same order as their Subscribe requests.
		/// </summary>
		EventImcPermission,
		EventImcLocal,
		EventImcOnline,
		EventReceipt,
		EventCashier,
		EventIsmNotice,
		EventSettings,
		EventEcrError,
		EventShiftOpening,
		EventShiftClosing,
		NeedDisconnect,

		/// <summary>
		/// The 1C kinds are pinned to 60 to 63, leaving a gap after NeedDisconnect; adding members
		/// above them does not shift these values, but values on the wire must stay fixed.
		/// </summary>
		RequestEncrypt1C = 60,
		ResponseEncrypt1C = 61,

		RequestDecrypt1C = 62,
		ResponseDecrypt1C = 63,

	}


	public enum FiscalCmdCheckEnum
	{
		/// <summary>
		/// NONE is zero, so a default-initialised value means no check command.
		/// </summary>
		FISCAL_CMD_CHECK_NONE = 0,
		FISCAL_CMD_CHECK_BEGIN,
		FISCAL_CMD_CHECK_CLOSE,
		FISCAL_CMD_CHECK_CANCEL,
		FISCAL_CMD_FLASH_FW,
	}

	public interface IExeCmdPack
	{
		/// <summary>
		/// Together with getLastCmd and setAnswerAndNextCmd, this drives the pack one command at a
		/// time, and endPack finishes it.
		/// </summary>
		public int getCmdCount();

		/// <summary>
		/// Last Exe-cmd in exe-sequence have no cmd para xml-req.
		/// (xml Answer stay at last Position in w-queue. Common bCmdState for all cmds in fiscalArg.)
		/// </summary>
		public bool getLastCmd(out string lastCmdTxt);

		/// <summary>
		/// last.
		/// if prompt - after cmd.Execute returned.
		/// as opposite - object present as NoticeOFD, not as cmdAnswer at fiscalCmdArg..
		/// </summary>
		public bool setAnswerAndNextCmd(string solrerexAnswer);

		public void endPack();

		public int getCmdTimeoutMillis();

		/// <summary>
		/// allow FW change port from 8330 to 8331 and vise versa.
		/// </summary>
		public void setComPort(string comName);
	}


	public interface IFiscalCmdPack
	{
		/// <summary>
		/// Returns null when there is no pack queue for the given device; cmdPackName is assigned
		/// even then, as required of an out parameter.
		/// </summary>
		public ConcurrentQueue<IExeCmdPack>? getExeCmdPack(string fiscalMac, out string cmdPackName);
	}

	// for braneLix - start instance of B-class - for monitoring/communications with mitsufiscal_2234
	public interface IFiscalInfoForm
	{
		/// <returns>
		/// true - already started - just bring to fore.
		/// false - new start A->B(NET to com 8330,8331)
		/// </returns>
		public bool startSolrerexMonitor(object monitorArg);
		public void showMessageBoxWarn(string txt);
		public void showMessageBoxWarn(string txt, string txtTitle);
		public void setFormTitle(string newTitle);
		public void resetForm();
	}

	public interface INotifyFDO
	{
		/// <summary>
		/// Peek reads the head notice without removing it, while dequeue removes it.
		/// </summary>
		public bool tryPeekNoticeOFD(out NoticePackageFDO outNoticeOFD);
		public bool tryDequeueNoticeOFD(out NoticePackageFDO outNoticeOFD);

		public void addAnswerFromOFD(byte[] ofdAnswer);
	}

	public interface ISerialPort
	{
		public void Write(byte[] buffer, int offset, int count);
		/// <summary>
		/// Returns the count of bytes actually read, which can be less than count.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count);
	}

}
