/*
 * Find element that exposes its find data, Teardown, and a click handler returning a bool.
 */
using UnityEngine;

public interface IFindElement
{
	IUserFindData FindData
	{
		get;
	}

	void Teardown();

	bool OnElementClick();
}
