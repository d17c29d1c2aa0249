/// <summary>
/// WebSocket close codes stored as ushort. Implicit members count up from 1000 and from 1005, so
/// Undefined is 1004 and ServerError is 1011.
/// </summary>
public enum AlvitiaWebSocketCloseStatus : ushort
{
	Normal = 1000,
	Away,
	ProtocolError,
	UnsupportedData,
	Undefined,
	NoStatus = 1005,
	Abnormal,
	InvalidData,
	PolicyViolation,
	TooBig,
	MandatoryExtension,
	ServerError,
	TlsHandshakeFailure = 1015
}
