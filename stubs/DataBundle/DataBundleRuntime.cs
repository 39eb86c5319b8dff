// Stand-in for the Data Bundle plug-in's DataBundleRuntime: holds the data tables once the bundle is
// loaded and builds records of the game's [DataBundleClass] classes from them, field by field by name.
//
// The tables are read from JSON text (comments and trailing commas allowed):
//   { "<Table>": { "schema": "<DataBundleClass name>", "records": { "<key>": { "<field>": value, ... }, ... } }, ... }
// A value is a number, true/false, a string, an enum member's name, or (for a DataBundleRecordKey
// field) the key string. The record's key goes into the field marked [DataBundleKey]. Fields a record
// leaves out keep the value the class gives them.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

public class DataBundleRuntime
{
	private class Table
	{
		public string mName;
		public Type mSchema;
		public List<string> mKeys = new List<string>();
		public List<JsonElement> mRecords = new List<JsonElement>();
	}

	private static DataBundleRuntime s_instance = null;

	// Tables in file order.
	private List<Table> mTables = new List<Table>();

	/// <summary>
	/// Null until a bundle is loaded.
	/// </summary>
	public static DataBundleRuntime Instance
	{
		get { return s_instance; }
	}

	/// <summary>
	/// Reads the tables from text and, when every table and record reads, makes them the current
	/// bundle (Instance). Otherwise logs the error, leaves Instance as it was and returns false.
	/// </summary>
	public static bool Load(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			UnityEngine.Debug.LogError("DataBundleRuntime: the data bundle is empty");
			return false;
		}

		DataBundleRuntime runtime = new DataBundleRuntime();
		try
		{
			runtime.Read(text);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("DataBundleRuntime: " + e.Message);
			return false;
		}

		s_instance = runtime;
		return true;
	}

	private void Read(string text)
	{
		JsonDocumentOptions options = new JsonDocumentOptions();
		options.CommentHandling = JsonCommentHandling.Skip;
		options.AllowTrailingCommas = true;

		JsonElement root;
		using (JsonDocument document = JsonDocument.Parse(text, options))
		{
			root = document.RootElement.Clone();
		}

		foreach (JsonProperty tableProperty in root.EnumerateObject())
		{
			Table table = new Table();
			table.mName = tableProperty.Name;

			JsonElement schemaName;
			JsonElement records;
			if (tableProperty.Value.ValueKind != JsonValueKind.Object
				|| !tableProperty.Value.TryGetProperty("schema", out schemaName)
				|| !tableProperty.Value.TryGetProperty("records", out records)
				|| records.ValueKind != JsonValueKind.Object)
			{
				throw new FormatException("table " + table.mName + " needs \"schema\" and \"records\"");
			}

			table.mSchema = FindSchema(schemaName.GetString());
			if (table.mSchema == null)
			{
				throw new FormatException("table " + table.mName + ": no [DataBundleClass] class named " + schemaName.GetString());
			}

			foreach (JsonProperty record in records.EnumerateObject())
			{
				table.mKeys.Add(record.Name);
				table.mRecords.Add(record.Value);

				// Every record is built once here, so a bad value is found at load time.
				Fill(table, table.mKeys.Count - 1);
			}

			mTables.Add(table);
		}
	}

	private static Type FindSchema(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}

		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type type = assembly.GetType(name, false);
			if (type != null && type.IsDefined(typeof(DataBundleClassAttribute), false))
			{
				return type;
			}
		}

		return null;
	}

	/// <summary>
	/// A new record of the table's key, or null when the table or the key is not there or the table
	/// holds another schema. An empty table name looks the key up like InitializeRecord(key).
	/// </summary>
	public T InitializeRecord<T>(string table, string key) where T : class
	{
		if (string.IsNullOrEmpty(table))
		{
			return InitializeRecord<T>(key);
		}

		foreach (Table t in mTables)
		{
			if (t.mName == table && t.mSchema == typeof(T))
			{
				return Find<T>(t, key);
			}
		}

		return null;
	}

	/// <summary>
	/// A new record of the key from the first table (in file order) of schema T that holds it, or null.
	/// </summary>
	public T InitializeRecord<T>(string key) where T : class
	{
		foreach (Table t in mTables)
		{
			if (t.mSchema == typeof(T))
			{
				T record = Find<T>(t, key);
				if (record != null)
				{
					return record;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// New records of every row of the table, in file order; null when there is no such table of
	/// schema T.
	/// </summary>
	public T[] InitializeRecords<T>(string table) where T : class
	{
		foreach (Table t in mTables)
		{
			if (t.mName == table && t.mSchema == typeof(T))
			{
				T[] records = new T[t.mKeys.Count];
				for (int i = 0; i < records.Length; ++i)
				{
					records[i] = (T)Fill(t, i);
				}
				return records;
			}
		}

		return null;
	}

	/// <summary>
	/// Like InitializeRecords, but lazily; nothing when there is no such table.
	/// </summary>
	public IEnumerable<T> EnumerateRecords<T>(string table) where T : class
	{
		T[] records = InitializeRecords<T>(table);
		if (records == null)
		{
			yield break;
		}

		foreach (T record in records)
		{
			yield return record;
		}
	}

	private static T Find<T>(Table table, string key) where T : class
	{
		if (key == null)
		{
			return null;
		}

		int index = table.mKeys.IndexOf(key);
		if (index < 0)
		{
			return null;
		}

		return (T)Fill(table, index);
	}

	private static object Fill(Table table, int index)
	{
		string key = table.mKeys[index];
		JsonElement values = table.mRecords[index];
		string where = "table " + table.mName + ", record " + key;

		if (values.ValueKind != JsonValueKind.Object)
		{
			throw new FormatException(where + ": a record is a JSON object of fields");
		}

		object record = Activator.CreateInstance(table.mSchema, true);
		BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		foreach (FieldInfo field in table.mSchema.GetFields(flags))
		{
			if (field.IsDefined(typeof(DataBundleKeyAttribute), false))
			{
				field.SetValue(record, ConvertKey(field.FieldType, key, where));
			}
		}

		foreach (JsonProperty value in values.EnumerateObject())
		{
			FieldInfo field = table.mSchema.GetField(value.Name, flags);
			if (field == null)
			{
				throw new FormatException(where + ": " + table.mSchema.Name + " has no field " + value.Name);
			}

			try
			{
				field.SetValue(record, ConvertValue(field.FieldType, value.Value));
			}
			catch (Exception e)
			{
				throw new FormatException(where + ", field " + value.Name + ": " + e.Message);
			}
		}

		return record;
	}

	private static object ConvertKey(Type type, string key, string where)
	{
		if (type == typeof(string))
		{
			return key;
		}
		if (type == typeof(DataBundleRecordKey))
		{
			return new DataBundleRecordKey(key);
		}

		throw new FormatException(where + ": a key field must be a string or a DataBundleRecordKey");
	}

	private static object ConvertValue(Type type, JsonElement value)
	{
		if (value.ValueKind == JsonValueKind.Null && !type.IsValueType)
		{
			return null;
		}
		if (type == typeof(string))
		{
			return RequireString(value);
		}
		if (type == typeof(DataBundleRecordKey))
		{
			return new DataBundleRecordKey(RequireString(value));
		}
		if (type == typeof(bool))
		{
			return value.GetBoolean();
		}
		if (type == typeof(int))
		{
			return value.GetInt32();
		}
		if (type == typeof(long))
		{
			return value.GetInt64();
		}
		if (type == typeof(float))
		{
			return value.GetSingle();
		}
		if (type == typeof(double))
		{
			return value.GetDouble();
		}
		if (type.IsEnum)
		{
			string name = RequireString(value);
			if (!Enum.IsDefined(type, name))
			{
				throw new FormatException(type.Name + " has no member " + name);
			}
			return Enum.Parse(type, name);
		}

		throw new FormatException("fields of type " + type.Name + " are not read from the tables");
	}

	private static string RequireString(JsonElement value)
	{
		if (value.ValueKind != JsonValueKind.String)
		{
			throw new FormatException("expected a string, found " + value.ValueKind);
		}
		return value.GetString();
	}
}
