/*
 * Shared helpers for fiscal-device code: thread-safe flags kept in longs through Interlocked, byte
 * and hex conversions, version comparison, temp-directory and file helpers, extraction of error
 * codes from "<ERROR" XML answers, re-keying a device dictionary by MAC, and TCP and HTTPS
 * reachability probes. The static methods are mostly independent. The GetErrCodeXml overloads
 * chain from raw bytes, decoded as code page 1251, to the string parser and then to
 * SolrerexErrCodes for a description. ListMessages looks up code and message pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using selteVan;

namespace selteVan
{
	/// <summary>
	/// Keeps the stop flag in a long so Interlocked can read and write it atomically across
	/// threads; any nonzero value counts as set.
	/// </summary>
	public class StopRequired
	{
		private long stopRequired = 0;

		public bool isStopRequired()	{		return 0!=System.Threading.Interlocked.Read(ref stopRequired);		}
		public void setStopRequired()	{		System.Threading.Interlocked.Exchange(ref stopRequired, 1);		}
		public void resetStopRequired()	{		System.Threading.Interlocked.Exchange(ref stopRequired, 0);	}
	} // StopRequired

public	class AtomicBool
{
	long val = 0;

	public AtomicBool( bool newVal=false)
	{
		setVal( newVal);
	}
	public bool isTrue()	{	return 1 == System.Threading.Interlocked.Read(ref val);		}
	/// <summary>
	/// Exchange returns the old value, so the result is the previous state: with val at 0,
	/// setVal(true) returns false and leaves val at 1.
	/// </summary>
	public bool setVal( bool newVal)	{	return 1 ==System.Threading.Interlocked.Exchange( ref val, newVal?1:0);	}
} // AtomicBool


	public class FiscalCommon
{
	public	const string	SOLREREX_TMP_DIR_NAME = ".solrerex.tmp";
	/// <summary>
	/// 0x400000 is 4,194,304 bytes, the inclusive upper bound checked by IsValidImgSize.
	/// </summary>
	public	const long		MAX_FW_IMAGE_SIZE	= 0x400000;
	public const string	SOLREREX_BLANK_MAC	= "30-00-08-00-00-00";
	public static readonly byte[] Signature_OFD = { 0x2A, 0x08, 0x41, 0x0A };
	public static readonly byte[] Signature_OISM = { 0xDD, 0x80, 0xCA, 0xA1 };	// 221, 128, 202, 161
	public static readonly byte[] Signature_OKP = { 0xDD, 0x80, 0xCA, 0xA1 };	// 221, 128, 202, 161
	public const int 	ERR_CODE_OPENED_DOC_22		= 22;
	public	const 	int ERR_CODE_NONE_MARK_450	= 450;

	//---------------------------------------------------
	public static long	CmpBytes( byte[] left, int leftOffset, byte[] right, int rightOffset, int cmpLen)
	{
		// A range that is too short decides the result before any byte is compared: -1 if the left
		// one is short, 1 if only the right one is. Otherwise the result is the first byte
		// difference, e.g. 5 against 3 gives 2.
		if( left.Length - leftOffset < cmpLen) 
			return -1;
		if( right.Length - rightOffset < cmpLen) 
			return 1;
		for( var i=0; i<cmpLen;i++)
			if( left[leftOffset+i] != right[rightOffset+i]) 
				return left[leftOffset+i] - right[rightOffset+i];
		return 0;
	}
	//---------------------------------------------------
	public static int	CmpTxt( string txt1, string txt2)
	{
		return Comparer<string>.Default.Compare( txt1,txt2);
	}
	//---------------------------------------------------
	public static int	CmpObj< T>( T obj1, T obj2) where T : IComparable<T>
	{
		return Comparer<T>.Default.Compare( obj1,obj2);
	}
	//---------------------------------------------------
	public static System.Text.Encoding	GetEncodingWinRU()
{
	// The provider returns null when it cannot supply the page, and ASCII is then used instead.
	var encoding = System.Text.CodePagesEncodingProvider.Instance.GetEncoding( 1251);
	return encoding!=null? encoding: System.Text.Encoding.ASCII;
}
//---------------------------------------------------
public static System.Text.Encoding	GetDeviceEncoding()
{
	var encoding = System.Text.CodePagesEncodingProvider.Instance.GetEncoding( 866);
	return encoding!=null? encoding: System.Text.Encoding.ASCII;
}
	//---------------------------------------------------
	public static int ToInt( string txtNumber)
	{
		// Any parse failure, including null, yields 0, so a failed parse cannot be told apart from
		// the text "0".
		try	{		return Int32.Parse( txtNumber);	}
		catch( Exception ) {}
		return 0;
	}
	//---------------------------------------------------
	public static int IntFrom0x( string txtNumber)
	{
		try	{		return Convert.ToInt32( txtNumber, 16);	}
		catch( Exception ) {}
		return 0;
	}
	//---------------------------------------------------
	public static byte[]	TxtHex2bytes( string txtHex)
	{
		if( String.IsNullOrEmpty( txtHex))
			return null;
		// Odd lengths drop the last character, so "ABC" gives one byte and "A" gives an empty
		// array rather than null.
		byte[] binData= new byte[ txtHex.Length / 2];
		// The array is returned only if every hex pair parsed; a count below its length means
		// failure.
		return binData.Length == TxtHex2bytes( txtHex, binData, 0)? binData: null;
	}
	//---------------------------------------------------
	public static int	TxtHex2bytes( string txtHex, byte[] buff, int offsetInBuff)
	{
		// Returns the number of bytes written, or 0 on failure; a bad pair stops the loop but
		// leaves earlier bytes already written into buff.
		if( String.IsNullOrEmpty( txtHex) || 0>offsetInBuff || buff==null)
			return 0;

		var szHex= txtHex.Length / 2;
		if( offsetInBuff+szHex > buff.Length)
			return 0;
		for( int i=0;i<szHex;i++)
			if( !byte.TryParse( txtHex.AsSpan( i*2,2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out buff[ offsetInBuff+i]))
				return 0;
		return szHex;
	}
	//---------------------------------------------------
	public static string	TxtHexFromBytes( byte[] binData)
	{
		return TxtHexFromBytes( binData, 0, binData.Length);
	}
	//---------------------------------------------------
	public static string	TxtHexFromBytes( byte[] binData, int offset, int len)
	{
		string txtHex= "";
		// The loop stops at the array end or after len bytes, whichever comes first, so an
		// oversize len is clipped; {0x0A, 0xFF} gives "0AFF".
		for( var i= 0; i+offset < binData.Length && i<len; i++)
			txtHex+= binData[ i+offset].ToString( "X2");
		return txtHex;
	}

	//---------------------------------------------------
	public static long	GetTickMillis()
	{
		// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds on the local clock.
		return DateTime.Now.Ticks / 10000;
	}

	//---------------------------------------------------
	public static int	CmpVersion( string currVer, string otherVer)
	{
		// Null sorts before non-null: (null, "1") gives 0 - 1 = -1, and two nulls give 0.
		if( currVer==null || otherVer==null)
			return Convert.ToInt32( currVer!=null) - Convert.ToInt32( otherVer!=null);
		if( currVer.CompareTo( otherVer) == 0)
			return 0;

		string[]	currSubVers= currVer.Split( '.');
		string[]	othrSubVers= otherVer.Split( '.');
		// Segments compare as integers, so "1.10" is above "1.9"; a non-numeric segment in currVer
		// returns -1 before otherVer's segment is checked.
		for( int i=0; i < currSubVers.Length && i < othrSubVers.Length; i++)
			{
			if( !int.TryParse( currSubVers[i], out var v1))
				return -1;
			if( !int.TryParse( othrSubVers[i], out var v2))
				return  1;
			var cmp= v1.CompareTo( v2);
			if( cmp!=0)
				return cmp;
			}
		// When the shared segments match, more segments wins: "1.2" against "1.2.0" gives -1.
		return currSubVers.Length - othrSubVers.Length;
	}
	//---------------------------------------------------
	public static string  GetTmpDir()
	{
        try	
		    {
		    // Returns null if the directory cannot be built or created, so callers must check.
		    var tmpDir= System.IO.Path.Combine( System.IO.Path.GetTempPath(), SOLREREX_TMP_DIR_NAME);
		    if( !Directory.Exists( tmpDir))   
		        Directory.CreateDirectory( tmpDir);
	        return tmpDir;    
	        } 
        catch{}
        return null;
    } 
    //---------------------------------------------------
	public static bool	DeleteFile( string fpath)  
	{  
		// File.Delete does not throw for a missing file, so true here means no exception was
		// raised, not that a file existed.
		if( !IsEmpty( fpath))
			try{			File.Delete( fpath);	return true;		}
			catch{}
		return false; 
	}
	//---------------------------------------------------
	public static long	GetFileSize( string fpath)  
	{  
		// A missing file or any error yields 0, the same as an empty file.
		if( !IsEmpty( fpath))
			try{			return new FileInfo( fpath).Length;		}
			catch{}
		return 0; 
	}
	//---------------------------------------------------
	public static bool	IsEmpty( string txt) 
	{ 
		return txt==null || txt.Length==0; 
	}
	//---------------------------------------------------
	public static bool	IsValidImgSize( long szImgFW) 
	{ 
		// Zero and negative sizes are rejected; the limit itself is allowed.
		return 0 < szImgFW && szImgFW <= MAX_FW_IMAGE_SIZE; 
	}
	//---------------------------------------------------
	public static int	GetErrCodeXml( byte[] errXmlAnswer, out string errDescription)
	{
		errDescription = null;
		return errXmlAnswer==null || errXmlAnswer.Length==0? 0: GetErrCodeXml( FiscalCommon.GetEncodingWinRU().GetString( errXmlAnswer), ref errDescription);
	}
	//---------------------------------------------------
	public static int	GetErrCodeXml( string errXmlAnswer, ref string errDescription)
	{
		errDescription = null;
		var errCode= GetErrCodeXml( errXmlAnswer);
		if(0 == errCode)  
			return 0;
		errDescription = SolrerexErrCodes.GetErrDescription( errCode);
		return errCode;
	}
	//---------------------------------------------------
	public static int	GetErrCodeXml( string errXmlAnswer)
	{
		// A case-insensitive check of the first six characters avoids XML parsing for answers that
		// are not errors.
		if( string.IsNullOrEmpty( errXmlAnswer) || 0!=string.Compare( "<ERROR", 0, errXmlAnswer, 0, "<ERROR".Length, true))
			return 0;

		try
			{
			var xmlDoc= new XmlDocument();
			xmlDoc.LoadXml( errXmlAnswer);
			if( xmlDoc.DocumentElement != null && 
				xmlDoc.DocumentElement.Attributes != null &&
				0 < xmlDoc.DocumentElement.Attributes.Count)
				{
				// Only the first attribute is read, and only if it is named "No" in any case:
				// <ERROR No="22"/> gives 22. A non-numeric value throws inside the try and yields
				// 0.
				var xmlNode= xmlDoc.DocumentElement.Attributes[0];
				if( xmlNode!=null && 0==string.Compare( "No", xmlNode.Name, true))
					return int.Parse( xmlNode.InnerText);
				}
			}
		catch{ }
		return 0;
	}
	//---------------------------------------------------
	public static bool	ReplaceFiscalMAC<DictionaryT>( string prevMAC, string newMAC, DictionaryT dictFiscals) where DictionaryT:IDictionary
	{
		// Equal MACs succeed without touching the dictionary, even if the key is absent.
		if( String.Compare( prevMAC, newMAC)==0)
			return true;
		// An absent prevMAC leaves the dictionary unchanged and gives false.
		if( !dictFiscals.Contains( prevMAC))
			return false;
		try{
			// The new key is set before the old one is removed.
			var newDevice= dictFiscals[ prevMAC];
			// If newMAC is already a key, its entry is overwritten by the moved device.
			dictFiscals[ newMAC]= newDevice;
			dictFiscals.Remove( prevMAC);
			return true;
			}
		catch{}
		return false;
	}
	//---------------------------------------------------
	public static bool	CheckSocketConnect( string host_, int port_)
	{
		// Rejects ports below 1; the socket is IPv4 TCP only.
		if( String.IsNullOrEmpty( host_) || 1 > port_) 
			return false;
		Socket sock= null;
		try
		{
			sock= new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			sock.Connect( host_, port_);
			sock.Disconnect( false);
			return true;
		}
		catch{}
		finally
		{
			// Close runs on success and on failure, so the socket is released either way.
			if( sock!=null)
				sock.Close();
		}
		return false;
	}
	//---------------------------------------------------
	public static bool	CheckInternetDoPost( string txtURL)
	   {	
	   	if( String.IsNullOrEmpty( txtURL))
	   		return false;
	   try	
	       {
				HttpClientHandler handler = new HttpClientHandler();
				// Restricts the handshake to TLS 1.2 or 1.3.
				handler.SslProtocols= SslProtocols.Tls12|SslProtocols.Tls13;
				using (var client = new HttpClient(handler))
				{
    				HttpRequestMessage request= new HttpRequestMessage( HttpMethod.Post, txtURL);
					request.Content= new StringContent("", Encoding.UTF8, "application/json");
    				// Result blocks the caller until the request finishes; only status 200 counts
    				// as reachable, and any other status or exception gives false.
    				using var response = client.SendAsync( request).Result;
					return response.StatusCode == System.Net.HttpStatusCode.OK;
        			}
    		}
   		catch{}
	   	return false;
	}
	//---------------------------------------------------
}// FiscalCommon


public class ListMessages : List<CodeMsg>
{
	public CodeMsg	FindMsgForCode( int code)
	{
		// Code 0 never matches, and the first entry with an equal code is returned.
		if( 0 != code)
			for( int i=0; i<this.Count; i++)
				if( this[i].code == code)
					return this[i];
		return null;
	}
	//-------------------------------------------
	public CodeMsg	FindMsgForCode( string message)
	{
		// Uses string equality, so a null message matches an entry whose message is null.
		for( int i=0; i<this.Count; i++)
			if( this[i].message==message)
				return this[i];
		return null;
	}
	//-------------------------------------------
}
} 
