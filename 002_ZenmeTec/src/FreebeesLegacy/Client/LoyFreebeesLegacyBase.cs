/*
 * Base for an XML-over-HTTPS client whose connection settings come from an IVelbeTecRequest, using
 * the GC_ fields when FT is Gc and the LOY_ fields otherwise. Subclasses implement the public Send
 * and call the protected Send. That method has MakeWebRequest build the URL, serialize the body
 * through EncodeXml, log it and write it. It then reads the reply, decompressing it if needed, and
 * logs it. Failures come back as Error values in result tuples rather than as exceptions, and an
 * HTTP error body is parsed as Resp and turned into a translated message. Log masks SecurityKey
 * and Card, both set in the constructor, before anything reaches the log file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
	/// <summary>
	/// FT only selects which group of settings the constructor reads. Req is the type serialized as
	/// the request body, and Resp is the type an error body is parsed into; Resp must be IErrorable
	/// so GetMessageFromGenericError can ask it for a message.
	/// </summary>
	public abstract class LoyFreebeesLegacyBase<FT, Req, Resp> : EftProcessTools, ZenmeTec.FreebeesLegacy.Client.IRequester
		where FT : FreebeesType
		where Req : class
		where Resp : class, ZenmeTec.FreebeesLegacy.Client.IErrorable
	{
		protected const string POST = "POST";
		protected const string URL_PREFIX_POINTS = "Lanvalia/1.1/Freebees";
		protected const string URL_PREFIX_GIFT = "Lanvalia/1.1/GiftCard";
		/// <summary>
		/// Kept so that error messages can later be translated through Translation.For.
		/// </summary>
		protected LanvaliaEftCardLanguage _lang;

		public LoyFreebeesLegacyBase( IVelbeTecRequest req )
		{
			LogPath = req.LogPath;
			// Only the exact type Gc selects the gift-card settings; every other FT falls through
			// to the loyalty settings.
			if( typeof( FT ) == typeof( Gc ) )
			{
				Host = req.GC_Host1;
				PartnerId = req.GC_Branch;
				LocationId = req.GC_UserId;
				SecurityKey = req.GC_UserPw;
				TimeoutInMs = req.GC_Timeout;
			}
			else
			{
				Host = req.LOY_Host1;
				PartnerId = req.LOY_Branch;
				LocationId = req.LOY_UserId;
				SecurityKey = req.LOY_UserPw;
				TimeoutInMs = req.LOY_Timeout;
			}
			// An empty employee name is stored as null, so the CashierName attribute built from it
			// is left out of the serialized request.
			EmployeeName = ( string.IsNullOrEmpty( req.NameEmployee ) ? null : req.NameEmployee );
			_lang = (LanvaliaEftCardLanguage)req.Language;
			// Language value 0 maps to "fr", and every other value maps to "en".
			Language = ( _lang == 0 ? "fr" : "en" );
			// Card is stored already sanitised, so the masking in Log matches the number as it is
			// actually sent.
			Card = SanitiseCardNum( req.NoCard );
		}

		public string LogPath { get; private set; }

		public string Host { get; private set; }

		public string PartnerId { get; private set; }

		public string LocationId { get; private set; }

		public string SecurityKey { get; private set; }

		public string EmployeeName { get; private set; }

		public string Language { get; private set; }

		public string Card { get; private set; }

		public int TimeoutInMs { get; private set; }

		protected Uri Uri( string path, string query )
		{
			return new UriBuilder( Host ) { Scheme = "https", Port = 443, Path = path, Query = query }.Uri;
		}

		protected string UrlEncode( string s )
		{
			// EscapeDataString also escapes '&', '=' and '?', so a value cannot break the query
			// string it is placed in.
			return System.Uri.EscapeDataString( s );
		}

		public static string SanitiseCardNum( string s )
		{
			// Drops a single leading 'm' or 'M', so "M4500123" becomes "4500123". A null card
			// stays null, and an empty one stays empty because FirstOrDefault yields '\0'.
			if( ( s?.ToLowerInvariant()?.FirstOrDefault() ) == 'm' )
			{
				return s.Substring( 1 );
			}
			return s;
		}

		public abstract (Resp, Error) Send( IVelbeTecRequest req );

		/// <summary>
		/// On success, returns the status and the decoded payload with a null error. On an HTTP
		/// error status, returns the status and an Error but no payload. On other failures, only an
		/// Error is returned.
		/// </summary>
		protected (HttpStatusCode? status, string payload, Error err) Send( string method, string path, string query, Req body )
		{
			try
			{
				var (req, err) = MakeWebRequest( method, path, query, body );
				if( err != null )
					return (default, default, err);

				// Timeout is in milliseconds and bounds the wait in GetResponse below.
				req.Timeout = TimeoutInMs;
				// GetResponse throws a WebException for error statuses, so this path only handles
				// replies that the framework treats as successful.
				using( HttpWebResponse resp = req.GetResponse() as HttpWebResponse )
				{
					using( var rstream0 = resp.GetResponseStream() )
					{
						using( StreamReader rstream = new StreamReader( WrapDecompressionIfNeeded( resp, rstream0 ) ) )
						{
							string receiveStr = rstream.ReadToEnd();

							LogRecv( receiveStr );

							return (resp.StatusCode, receiveStr, null);
						}
					}
				}
			}
			catch( WebException HttpEx )
			{
				// A response object is present only when the server actually answered; timeouts or
				// connection failures have none and use the else branch.
				if( HttpEx.Response is HttpWebResponse )
				{
					try
					{
						using( var resp = HttpEx.Response as HttpWebResponse )
						{
							using( var r1 = resp.GetResponseStream() )
							{
								using( StreamReader readStream = new StreamReader( WrapDecompressionIfNeeded( resp, r1 ) ) )
								{
									Log( "***Erreur: " + HttpEx.Message + Environment.NewLine + "Status Code: " + resp.StatusCode );

									string receiveStr = readStream.ReadToEnd();
									LogRecv( receiveStr );

									// The payload is not returned here; the error body is reduced
									// to an Error carrying the status and a translated message.
									return (resp.StatusCode, default, GetMessageFromGenericError( resp, receiveStr ));
								}
							}
						}
					}
					catch( Exception ex )
					{
						Log( "***Erreur: " + ex.Message );
						return (default, default, new Error( ex ));
					}
				}
				else
				{
					Log( "***Erreur: " + HttpEx.Message );
					return (default, default, new Error( HttpEx ));
				}
			}
			catch( Exception ex )
			{
				Log( "***Erreur: " + ex.Message );
				return (default, default, new Error( ex ));
			}
		}

		/// <summary>
		/// Builds a serializer on every call, and turns any deserialization failure into an Error
		/// after logging it.
		/// </summary>
		protected (TT value, Error err) ParseXml<TT>( string payload )
			where TT : class
		{
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer( typeof( TT ) );
				using( StringReader textReader = new StringReader( payload ) )
				{
					return ((TT)xmlSerializer.Deserialize( textReader ), null);
				}
			}
			catch( Exception ex )
			{
				Log( "***Erreur: " + ex.Message );
				return (default, new Error( ex ));
			}
		}

		protected (string payload, Error err) EncodeXml<TT>( TT payload )
			where TT : class
		{
			try
			{
				var xmlSerializer = new XmlSerializer( typeof( TT ) );

				var settings = new XmlWriterSettings();
				settings.Indent = false;
				// With the declaration omitted and no indentation, the result is just the bare
				// root element; MakeWebRequest turns this string into UTF-8 bytes itself.
				settings.OmitXmlDeclaration = true;
				settings.Encoding = Encoding.UTF8;

				using( StringWriter textWriter = new StringWriter() )
				{
					using( XmlWriter xmlWriter = XmlWriter.Create( textWriter, settings ) )
					{
						XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
						// Mapping the empty prefix to the empty namespace stops the serializer
						// from adding xmlns:xsi and xmlns:xsd to the root element.
						ns.Add( "", "" );
						xmlSerializer.Serialize( xmlWriter, payload, ns );
						return (textWriter.ToString(), null);
					}
				}
			}
			catch( Exception ex )
			{
				Log( "***Erreur: " + ex.Message );
				return (default, new Error( ex ));
			}
		}

		private static Stream WrapDecompressionIfNeeded( HttpWebResponse resp, Stream stream )
		{
			// The Content-Encoding header is matched by substring, with gzip checked before
			// deflate; any other value leaves the stream unchanged.
			if( resp.ContentEncoding.Contains( "gzip" ) )
				return new GZipStream( stream, CompressionMode.Decompress );
			else if( resp.ContentEncoding.Contains( "deflate" ) )
				return new DeflateStream( stream, CompressionMode.Decompress );
			else
				return stream;
		}

		protected Error GetMessageFromGenericError( HttpStatusCode? status, string statusDesc, Resp genErr )
		{
			// For 200 or an unknown status, the prefix is empty. For other statuses it reads like
			// "HTTP 404 (Not Found) from Freebees. ", and the description part is dropped when it
			// is empty. genErr must not be null.
			string dbgMsg = ( status == HttpStatusCode.OK || !( status.HasValue ) ? "" : string.Format( "HTTP {0} ", (int)status.Value ) + ( string.IsNullOrEmpty( statusDesc ) ? "" : "(" + statusDesc + ") " ) + "from Freebees. " );
			var msg = genErr.GetMessage( Translation.For( _lang ) );
			return new Error( status, dbgMsg + msg );
		}

		protected Error GetMessageFromGenericError( HttpWebResponse webResp, string payload )
		{
			var status = webResp?.StatusCode;
			var statusDesc = webResp?.StatusDescription;
			var dbgMsg = ( status.HasValue ? string.Format( "HTTP {0} ", (int)status.Value ) + ( string.IsNullOrEmpty( statusDesc ) ? "" : "(" + statusDesc + ") " ) + "from Freebees. " : "" );
			try
			{
				// ParseXml already catches its own exceptions, so a parse failure comes back
				// through err. The catch below handles exceptions thrown while building the
				// message instead.
				var (genErr, err) = ParseXml<Resp>( payload );
				if( err != null )
					return err;
				return GetMessageFromGenericError( status, statusDesc, genErr );
			}
			catch( Exception ex )
			{
				Log( "***Erreur: " + ex.Message );
				// The fallback prefers the HTTP status text and uses the exception message only
				// when no status is known.
				if( !string.IsNullOrEmpty( dbgMsg ) )
					return new Error( webResp?.StatusCode, dbgMsg );
				else
					return new Error( webResp?.StatusCode, ex.Message );
			}
		}

		protected void LogSend( string data )
		{
			Log( "FBLEG <- " + data );
		}

		protected void LogRecv( string data )
		{
			Log( "FBLEG -> " + data );
		}

		protected void Log( string data )
		{
			// Every occurrence is replaced by 'x' characters of the same length, so a key "abc123"
			// is logged as "xxxxxx". This applies to sent URLs and bodies as well as to received
			// text.
			if( !string.IsNullOrEmpty( SecurityKey ) )
				data = data.Replace( SecurityKey, new string( 'x', SecurityKey.Length ) );
			if( !string.IsNullOrEmpty( Card ) )
				data = data.Replace( Card, new string( 'x', Card.Length ) );
			EftProcessTools.LogToFile( data, LogPath );
		}

		/// <summary>
		/// The body is serialized, logged and written to the request stream here, so the request is
		/// already under way before the caller sets Timeout and calls GetResponse. A null body
		/// object sends no body and sets no content type.
		/// </summary>
		protected (HttpWebRequest req, Error err) MakeWebRequest( string method, string path, string query, Req bodyObject )
		{
			var url = Uri( path, query );
			byte[] body = null;
			if( bodyObject != null )
			{
				var (bodyXml, err) = EncodeXml( bodyObject );
				if( err != null )
					return (default, err);

				LogSend( url?.ToString() + Environment.NewLine + bodyXml );
				body = System.Text.Encoding.UTF8.GetBytes( bodyXml );
			}
			else
			{
				LogSend( url?.ToString() + " <no body>" );
			}

			var req = System.Net.WebRequest.CreateHttp( url );
			req.Method = method;
			// A null body makes this condition false, so the content type and request stream are
			// only used when there are bytes to send.
			if( body?.Length > 0 )
			{
				req.ContentType = "application/xml";

				using( Stream reqStream = req.GetRequestStream() )
				{
					reqStream.Write( body, 0, body.Length );
				}
			}
			return (req, null);
		}
	}
}
