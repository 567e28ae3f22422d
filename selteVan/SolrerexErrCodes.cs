/*
 * Maps a register error code to a fixed description. GetErrDescription gives null when the lookup
 * finds no entry.
 */
namespace selteVan
{
public class CodeMsg
{
	public int		code;
	public string	message;
	public CodeMsg( int code_, string message_)	{	code= code_;	message= message_;	}
}

/// <summary>Описания кодов ошибок ФР, которые разбирает программа.</summary>
public static class SolrerexErrCodes
{
	/// <summary>
	/// Built once with the class; FindMsgForCode does the matching.
	/// </summary>
	static readonly ListMessages listMessages= new ListMessages
		{
		new CodeMsg( FiscalCommon.ERR_CODE_OPENED_DOC_22,	"Открыт документ"),
		new CodeMsg( FiscalCommon.ERR_CODE_NONE_MARK_450,	"Неверный запрос"),
		new CodeMsg( 620,	"Маркировка не разрешена"),
		new CodeMsg( 621,	"Проверка ОИСМ не пройдена"),
		};
	//-------------------------------------------
	public static string	GetErrDescription( int errCode)
	{
		return listMessages.FindMsgForCode( errCode)?.message;
	}
}
}
