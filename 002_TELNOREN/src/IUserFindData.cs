/*
 * Find data with an int ID, a sort key and a UserFindDataType.
 */
using System;

public interface IUserFindData
{
	int ID
	{
		get;
	}

	int SortKey
	{
		get;
	}

	UserFindDataType Type
	{
		get;
	}
}
