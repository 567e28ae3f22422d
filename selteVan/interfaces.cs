using System;

namespace selteVan
{
/// <summary>Состояние смены.</summary>
public enum FiscalShiftStatus
{
    /// <summary>Смена закрыта.</summary>
    FISCAL_SHIFT_CLOSED = 0,
    /// <summary>Смена открыта.</summary>
    FISCAL_SHIFT_OPENED = 1,
    /// <summary>Смена открыта больше 24 часов</summary>
    FISCAL_SHIFT_OVERDUE = 2
}

/// <summary>Получение состояния ФР.</summary>
public interface IFiscalStatusGet
{
    BraneLixRestAnswer getBraneLixRest(String fiscalMac);
    Int32 getCountTxtRecordsUpradeFW(String fiscalMac);
    /// <summary>
    /// startInx lets a caller fetch only the records added since its last read, using the count
    /// from getCountTxtRecordsUpradeFW.
    /// </summary>
    TxtRecord[] getTxtRecordsUpradeFW(String fiscalMac, Int32 startInx = 0);
    /// <summary>Возвращает текущее состояние обновления. </summary>
    StatusUpgradeFW getStatusUpgradeFW(String fiscalMac, out Int32 persentProgress);
    Boolean isFlashingFW(String fiscalMac);
    FiscalInfoFW getAvailableInfoFW(String fiscalMac, out String currfiscalFW);
    String[] getConnectedFiscalSNs();
}
/// <summary>Состояние ФР, от приложения (с ФР) к серверу.</summary>
public interface IFiscalStatusSet
{
    Boolean setBraneLixRest(String fiscalSN, String fiscalMac, BraneLixRestAnswer newVal);
    Boolean startUpgradeFW(String fiscalMac, ImgInfoFW imgInfoFW, String postApiDownloadFW_);
    /// <summary>
    /// upgradeResult false together with a message is how the download code reports a cancelled or
    /// failed upgrade.
    /// </summary>
    Boolean endUpgradeFW(String fiscalMac, Boolean upgradeResult, String endTxtMsg_);
    /// <summary>
    /// Called after every accepted block with the total number of bytes received so far, not the
    /// size of that block.
    /// </summary>
    Boolean setDownloadedBytesImgFW(String fiscalMac, Int64 downloadedSize_);
    Boolean setFlashingBytesImgFW(String fiscalMac, Int64 flashingSize_);
}
/// <summary>Статусы обновления ФР. </summary>
public enum StatusUpgradeFW
{
    /// <summary>
    /// FAILED is negative, so ordering by value puts it before NONE.
    /// </summary>
    NONE = 0, PROCESSING=1, OK=2, FAILED=-1
}
/// <summary>Проверить доступен ли Web сервер.</summary>
public interface ISolrerexConnect
{
    Boolean checkSocketConnect(String host_, Int32 port_);
}
/// <summary>Обновлять ПО фискального регистратора.</summary>
public interface ISolrerexUpgrade {
    Boolean startUpgradeFW(FiscalInfoFW fiscalInfoFW2Upgrade);
}
}
