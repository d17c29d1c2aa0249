/*
 * Type that builds a JSON representation of itself.
 */
using Json;

public interface IJsonConvertible
{
	Builder ToJson();
}
