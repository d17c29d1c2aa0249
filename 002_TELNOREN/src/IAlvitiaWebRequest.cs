/*
 * Abstraction over one HTTP request. The URL is read-only, while Method and Timeout can be set.
 * The body is handed to Send, and afterwards progress, byte counts, completion, error state,
 * response code, data and headers are read back.
 */
using System;
using System.Collections.Generic;

public interface IAlvitiaWebRequest
{
	string URL
	{
		get;
	}

	string Method
	{
		get;
		set;
	}

	float Timeout
	{
		get;
		set;
	}

	float Progress
	{
		get;
	}

	long BytesDownloaded
	{
		get;
	}

	long BytesUploaded
	{
		get;
	}

	bool IsDone
	{
		get;
	}

	bool IsError
	{
		get;
	}

	string Error
	{
		get;
	}

	AlvitiaHTTPCode ResponseCode
	{
		get;
	}

	byte[] ResponseData
	{
		get;
	}

	Dictionary<string, string> ResponseHeaders
	{
		get;
	}

	void SetRequestHeader(string name, string value);

	void Abort();

	void Send(byte[] data);

	void Teardown();
}
