using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Json;

#region Data Source Attribute

/// <summary>
/// Attribute for specifying where the data will uh... come from.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class DataSource : Attribute, IEnumerable
{
	string _path = string.Empty;
	bool _isDirectory = false;
	string _sourceName = string.Empty;
	string _identifier = string.Empty;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="sourceName">Source name.</param>
	/// <param name="fileOrDirectory">File or directory.</param>
	/// <param name="identifier">Identifier.</param>
	public DataSource (string sourceName, string fileOrDirectory, string identifier = null)
	{
		_sourceName = sourceName;
		_identifier = identifier;
		// The path is relative to Application.dataPath; File.GetAttributes throws if it is
		// missing, so a bad path fails when the attribute is built.
		_path = FileUtils.MakeFilePath(UnityEngine.Application.dataPath, fileOrDirectory);
		var attrs = File.GetAttributes (_path);
		_isDirectory = (attrs & FileAttributes.Directory) == FileAttributes.Directory;
	}

	/// <summary>
	/// Gets the name of the source.
	/// </summary>
	/// <value>The name of the source.</value>
	public string SourceName {
		get {
			return _sourceName;
		}
	}

	/// <summary>
	/// Returns an enumerator that iterates through a collection.
	/// </summary>
	/// <returns>An enumerator that can be used to iterate through the collection.</returns>
	public IEnumerator GetEnumerator()
	{
		if (_isDirectory) 
		{
			// Only *.txt files in the top directory are read, not subfolders; each file yields one
			// element named by its file name.
			var files = Directory.GetFiles (_path, "*.txt");
			foreach (var file in files) 
			{
				Json.Value json;
				using (StreamReader reader = new StreamReader (file)) {
					json = Parser.Parse (reader.ReadToEnd ());
				}

				// Items are KeyValuePair of parsed JSON and a display name used in error messages.
				yield return new KeyValuePair<Json.Value, string>(json, Path.GetFileName(file));
			}
		} 
		else 
		{
			Json.Value json;
			using (StreamReader reader = new StreamReader (_path)) {
				json = Parser.Parse (reader.ReadToEnd ());
			}

			if (string.IsNullOrEmpty (_identifier)) {
				yield return new KeyValuePair<Json.Value, string>(json, Path.GetFileName(_path));
			}
			else
			{
				// Matches are collected first because values cannot be yielded from inside the
				// delegate.
				var elements = new List<KeyValuePair<Json.Value, string>>();
				if (_identifier == "*")
				{
					json.ForeachObject(delegate(string key, Json.Value val)
						{
							elements.Add(new KeyValuePair<Json.Value, string>(val, Path.GetFileName(_path) + " : " + key));
						});
				}
				else
				{
					json.ForeachArray(delegate(int i, Json.Value val)
						{
							// Array items without the identifier member are skipped silently.
							if (val.MemberNames.Contains(_identifier))
							{
								// The display name looks like "file.txt : id:Sword".
								elements.Add(new KeyValuePair<Json.Value, string>(val, Path.GetFileName(_path) + " : " + _identifier + ":" + val[_identifier].AsString));
							}
						});
				}
				
				foreach (var kvp in elements)
				{
					yield return kvp;
				}
			}
		}
	}

	/// <summary>
	/// Determines whether the specified element exists at the data source.
	/// </summary>
	/// <returns><c>true</c> if this instance contains element name the specified elementName; otherwise, <c>false</c>.</returns>
	/// <param name="elementName">Element name.</param>
	public bool ContainsElement(string elementName)
	{
		if (_isDirectory)
		{
			// For a directory source an element exists when "<name>.txt" exists there.
			var elementPath = FileUtils.MakeFilePath(_path, elementName + ".txt");
			if (File.Exists(elementPath))
			{
				return true;
			}
		}
		else 
		{
			// The file is read and parsed again on every call; nothing is cached.
			using (StreamReader reader = new StreamReader (_path)) {
				var json = Parser.Parse(reader.ReadToEnd());
			
				if (string.IsNullOrEmpty(_identifier))
				{
					// With no identifier, any non-null top-level member with that name counts.
					return !json[elementName].IsNull;
				}
				else
				{
					if (_identifier == "*")
						return json.MemberNames.Contains(elementName);

					// The "=>" prefix is passed to GetJsonElements with the identifier and is read
					// from each array item.
					var elements = DataValidationUtils.GetJsonElements(json, "=>" + _identifier);
					if (elements != null)
					{
						var arr = (from x in elements select x.AsString).ToArray();
						if (arr != null)
						{
							if (arr.Contains(elementName))
								return true;
						}
					}
				}
			}
		}

		return false;
	}
}
#endregion

#region Validation Initialization Attribute

/// <summary>
/// Attribute used to mark functions that initialize where json elements to be extracted from.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
public class ValidationJsonInitializer : Attribute
{
	private string _functionName;
	private bool _expectId = false;

	/// <summary>
	/// Gets the name of the function.
	/// </summary>
	/// <value>The name of the function.</value>
	public string FunctionName
	{
		get { return _functionName; }
	}

	public bool ExpectId
	{
		get { return _expectId; }
	}
	/// <summary>
	/// Constructor for initializer attribute.
	/// </summary>
	/// <param name="functionName">Function name.</param>
	public ValidationJsonInitializer (string functionName, bool expectId = false)
	{
		_functionName = functionName;
		_expectId = expectId;
	}
}
#endregion

#region Validation Factory Attribute/Classes

/// <summary>
/// Subclasses need a parameterless constructor, since ValidationJsonFactoryExplicit builds them
/// through Activator.
/// </summary>
public abstract class BaseValidationFactory
{
	/// <summary>
	/// Creates instance of the object.
	/// </summary>
	/// <returns>The create.</returns>
	/// <param name="v">V.</param>
	public abstract object Create (Json.Value v);
}

/// <summary>
/// Attribute used to initialize a validation function's return value to be passed to the validation functor.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
public abstract class ValidationJsonFactory : Attribute
{
	/// <summary>
	/// Creates instance of the object.
	/// </summary>
	/// <returns>The create.</returns>
	/// <param name="val">Value.</param>
	public abstract object Create (Json.Value val);
}

/// <summary>
/// Validation JSON factory used to explicitly instantiate the provided BaseValidationFactory object.
/// </summary>
public class ValidationJsonFactoryExplicit : ValidationJsonFactory
{
	#region Data

	protected Type _type;

	#endregion

	/// <summary>
	/// Instantiate a BaseValidationFactory with a type. 
	/// </summary>
	/// <param name="type">The type to use for a BaseValidationFactory.</param>
	public ValidationJsonFactoryExplicit (Type type)
	{
		_type = type;
	}

	/// <summary>
	/// Creates instance of the object through the BaseValidationFactory.
	/// </summary>
	/// <returns>The create.</returns>
	/// <param name="val">Value.</param>
	public override object Create (Json.Value val)
	{
		// Instantiate one BaseValidationFactory object
		BaseValidationFactory baseValidationFactory = Activator.CreateInstance(_type) as BaseValidationFactory;

		// Return that by calling upon its own Create function
		return baseValidationFactory.Create(val);
	}
}

/// <summary>
/// Validation JSON factory used to instantiate a generic object.
/// </summary>
public class ValidationJsonFactoryGeneric : ValidationJsonFactory
{
	#region Data

	protected Type _type;

	#endregion

	/// <summary>
	/// Instantiate the generic object with a type.
	/// </summary>
	/// <param name="type">The type to use.</param>
	public ValidationJsonFactoryGeneric (Type type)
	{
		_type = type;
	}

	/// <summary>
	/// Creates instance of the object.
	/// </summary>
	/// <returns>The create.</returns>
	/// <param name="val">Value.</param>
	public override object Create (Json.Value val)
	{
		// The JSON value is ignored; the type needs a parameterless constructor.
		return Activator.CreateInstance(_type);
	}
}
#endregion
