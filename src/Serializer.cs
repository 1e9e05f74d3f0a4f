/*
 * Turns game values into a binary stream and back. Each value starts with a bool null flag, then
 * its runtime type's assembly-qualified name, so Deserialize can pick the matching reader.
 * Initialize runs lazily on the first Serialize, Deserialize or CanSerialize call. It scans every
 * loaded assembly for public static methods tagged as serializer or deserializer, pairs them by
 * target type, and adds hand-written entries for save-data classes, two enums and several
 * dictionaries. Lookup uses the exact runtime type, and a type with no entry falls back to a
 * BinaryFormatter. Writer and reader must take the same steps in the same order, since only
 * strings and byte blobs carry their own lengths.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ProjectAutomata {
	public static class Serializer {
		/// <summary>
		/// Untyped writer signature stored in the registry; the value arrives as object and each
		/// implementation casts it to its own type.
		/// </summary>
		public delegate void SerializeAction (BinaryWriter writer, object obj);
		public delegate void SerializeAction<in T> (BinaryWriter writer, T obj);

		/// <summary>
		/// Must read exactly the bytes its paired SerializeAction wrote and return the boxed value,
		/// or every later read in the stream shifts.
		/// </summary>
		public delegate object DeserializeAction(BinaryReader reader);
		public delegate T DeserializeAction<out T>(BinaryReader reader);

		/// <summary>
		/// Set only at the end of Initialize, so an exception partway leaves it false and the next
		/// call rebuilds both dictionaries and repeats the whole scan.
		/// </summary>
		private static bool initialized = false;
		/// <summary>
		/// Keyed by exact runtime type. It holds each scanned type and, unless that type opts out,
		/// its T[] and List&lt;T&gt; forms.
		/// </summary>
		private static Dictionary<Type, SerializeAction> serializers;
		private static Dictionary<Type, DeserializeAction> deserializers;
		private static BinaryFormatter formatter;
		/// <summary>
		/// Cached generic method definitions, so the name lookups in the NoGeneric helpers run only
		/// once.
		/// </summary>
		private static MethodInfo setupSerializersGenericMethodInfo;
		private static MethodInfo setupSerializerGenericMethodInfo;
		private static void Initialize () {
			if (initialized)
				return;
			
			serializers = new Dictionary<Type, SerializeAction>();
			deserializers = new Dictionary<Type, DeserializeAction>();

			//generic formatter, reading only the types that saves hold
			formatter = new BinaryFormatter();
			// The formatter consults the binder as it reads. A refused type raises
			// SerializationException, which Deserialize catches and logs.
			formatter.Binder = new SavegameTypesBinder();

			// Tagged methods are gathered here first, so serializers and deserializers can be
			// paired by target type before anything is registered.
			Dictionary<Type, Tuple<SerializerMethodAttribute, MethodInfo>> _serializers = new Dictionary<Type, Tuple<SerializerMethodAttribute, MethodInfo>>();
			Dictionary<Type, Tuple<DeserializerMethodAttribute, MethodInfo>> _deserializers = new Dictionary<Type, Tuple<DeserializerMethodAttribute, MethodInfo>>();

			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			// Calls GetTypes on every loaded assembly, engine and system ones included, so the
			// first call pays for reflection over all of them.
			Type[] types = assemblies.SelectMany(t => t.GetTypes()).ToArray();
			foreach (var type in types) {

				MethodInfo[] methodInfos = type.GetMethods(BindingFlags.Static | BindingFlags.Public);

				foreach (MethodInfo methodInfo in type.GetMethods(BindingFlags.Static | BindingFlags.Public)) {
					//well now, we got a static public method - check if its a serialize or deserialize method
					if (ReflectionHelper.HasAttribute(methodInfo, typeof(SerializerMethodAttribute), false) == true) {
						//yup, serializer, fetch the attribute and create a delegate
						object[] arr = methodInfo.GetCustomAttributes(false);
						SerializerMethodAttribute smAttribute = (SerializerMethodAttribute)arr.Where(a => a != null && a.GetType() == typeof(SerializerMethodAttribute)).FirstOrDefault();
						try {
							if (smAttribute == null) {
								Debug.LogError("SerializerMethodAttribute was null?!");
							} else {
								// Dictionary.Add throws on a second serializer for the same type;
								// the catch logs it and keeps the first one found.
								_serializers.Add(smAttribute.type, new Tuple<SerializerMethodAttribute, MethodInfo>(smAttribute, methodInfo));
							}
						} catch (Exception e) {
							Debug.LogError("Error while registering serializer attribute for " + smAttribute.type);
							Debug.LogException(e);
						}
					} else if (ReflectionHelper.HasAttribute(methodInfo, typeof(DeserializerMethodAttribute), false) == true) {
						//yup, deserializer, fetch the attribute and create a delegate
						object[] arr = methodInfo.GetCustomAttributes(false);
						DeserializerMethodAttribute smAttribute = (DeserializerMethodAttribute)arr.Where(a => a != null && a.GetType() == typeof(DeserializerMethodAttribute)).FirstOrDefault();
						try {
							if (smAttribute == null) {
								Debug.LogError("DeserializerMethodAttribute was null?!");
							} else {
								_deserializers.Add(smAttribute.type, new Tuple<DeserializerMethodAttribute, MethodInfo>(smAttribute, methodInfo));
							}
						} catch (Exception e) {
							Debug.LogError("Error while registering serializer attribute for " + smAttribute.type);
							Debug.LogException(e);
						}
					}
				}
			}
			
			//check for mismatched serializers
			{
				// Types tagged on only one side are logged and dropped from their map. Every type
				// left in _serializers therefore has a key in _deserializers, and the lookup in
				// the loop below cannot miss.
				var deserializerWithoutCounterpart = _serializers.Where(kvp => !_deserializers.ContainsKey(kvp.Key)).ToArray();
				var serializerWithoutCounterpart = _deserializers.Where(kvp => !_serializers.ContainsKey(kvp.Key)).ToArray();
				if (serializerWithoutCounterpart.Length > 0) {
					Debug.LogError("DeserializerMethodAttribute without serializer counterpart: " + string.Join(",", serializerWithoutCounterpart.Select(e => e.Key.ToString()).ToArray()));
					foreach (var kvp in serializerWithoutCounterpart) {
						_deserializers.Remove(kvp.Key);
					}
				}
				if (deserializerWithoutCounterpart.Length > 0) {
					Debug.LogError("SerializerMethodAttribute without deserializer counterpart: " + string.Join(",", deserializerWithoutCounterpart.Select(e => e.Key.ToString()).ToArray()));
					foreach (var kvp in deserializerWithoutCounterpart) {
						_serializers.Remove(kvp.Key);
					}
				}
			}


			foreach (var dictKvp in _serializers) {
				Type type = dictKvp.Key;
				var serAttr = dictKvp.Value;
				var deserAttr = _deserializers[type];
				// obj1 is the attribute and obj2 the MethodInfo. CreateDelegate needs the tagged
				// method to match the delegate's shape, for example (BinaryWriter, object)
				// returning void.
				SerializeAction serAction = (SerializeAction) Delegate.CreateDelegate(typeof(SerializeAction), serAttr.obj2);
				DeserializeAction deserAction = (DeserializeAction) Delegate.CreateDelegate(typeof(DeserializeAction), deserAttr.obj2);

				// A flag on either side is enough to register only the type itself, with no T[] or
				// List<T> entries; byte[] uses this.
				if (serAttr.obj1.forceNoArrayListSerializers || deserAttr.obj1.forceNoArrayListSerializers) {
					SetupSerializerNoGeneric(type, serAction, deserAction);
				} else {
					SetupSerializersNoGeneric(type, serAction, deserAction);
				}
			}

			#region special cases
			{
				//managersavedata
				SerializeAction serAction = SerializeObjectSaveData;
				// Lookup uses the exact runtime type, so this subclass needs its own entry or it
				// would fall through to the formatter. The generic reader constructs a
				// ManagerSaveData, so that is the type that comes back.
				DeserializeAction deserAction = DeserializeObjectSaveData<ManagerSaveData>;
				SetupSerializers<ManagerSaveData>(serAction, deserAction);


				serAction = SerializeObjectSaveData;
				deserAction = DeserializeObjectSaveData<EntitySaveData>;
				SetupSerializers<EntitySaveData>(serAction, deserAction);

				// Stored as four bytes through its uint value.
				serAction = (writer, obj) => { writer.Write((uint) obj); };
				deserAction = (reader) => { return (BlockReason) reader.ReadUInt32(); };
				SetupSerializers<BlockReason>(serAction, deserAction);

				// Stored as a single byte.
				serAction = (writer, obj) => { writer.Write((byte) obj); };
				deserAction = (reader) => { return reader.ReadByte(); };
				SetupSerializers<Biome>(serAction, deserAction);

				//special cases that have weird serialization needs..
				serAction = SerializeManagerSaveData;
				deserAction = DeserializeManagerSaveData;
				// Registered without array or list forms. The payload is an int count, then for
				// each entry the key type's assembly-qualified name and the value's own
				// serialization. There is no null flag for the dictionary or its values.
				SetupSerializer<Dictionary<Type, ManagerSaveData>>(serAction, deserAction);

				//gamedate/double (for timeofday)
				serAction = (writer, obj) => {
					Dictionary<GameDate, double> dict = (Dictionary<GameDate, double>) obj;
					// SerializeDictionary adds its own null flag and per-entry key and value flags
					// inside the payload, after the outer flag and type name written by Serialize.
					SerializeDictionary(writer, dict, SerializeGameDate, SerializeFloat64);
				};
				deserAction = (reader) => {
					return DeserializeDictionary<GameDate, double>(reader, DeserializeGameDate, DeserializeFloat64);
				};
				SetupSerializers<Dictionary<GameDate, double>>(serAction, deserAction);

				//gamedate/float (for namemapperchecks etc)
				serAction = (writer, obj) => {
					Dictionary<GameDate, float> dict = (Dictionary<GameDate, float>) obj;
					SerializeDictionary(writer, dict, SerializeGameDate, SerializeFloat32);
				};
				deserAction = (reader) => {
					return DeserializeDictionary<GameDate, float>(reader, DeserializeGameDate, DeserializeFloat32);
				};
				SetupSerializers<Dictionary<GameDate, float>>(serAction, deserAction);

				//gamedate/int (for factionmapcounter)
				serAction = (writer, obj) => {
					Dictionary<GameDate, int> dict = (Dictionary<GameDate, int>) obj;
					SerializeDictionary(writer, dict, SerializeGameDate, SerializeInt32);
				};
				deserAction = (reader) => {
					return DeserializeDictionary<GameDate, int>(reader, DeserializeGameDate, DeserializeInt32);
				};
				SetupSerializers<Dictionary<GameDate, int>>(serAction, deserAction);

				//gamedate/savegameprefabid (for entity positions)
				serAction = (writer, obj) => {
					Dictionary<GameDate, SavegamePrefabIdentifier> dict = (Dictionary<GameDate, SavegamePrefabIdentifier>) obj;
					SerializeDictionary(writer, dict, SerializeGameDate, SerializeSavegamePrefabIdentifier);
				};
				deserAction = (reader) => {
					return DeserializeDictionary<GameDate, SavegamePrefabIdentifier>(reader, DeserializeGameDate, DeserializeSavegamePrefabIdentifier);
				};
				SetupSerializers<Dictionary<GameDate, SavegamePrefabIdentifier>>(serAction, deserAction);

				//savegameprefabid/gamedate/int (for player hotbar)
				serAction = (writer, obj) => {
					Dictionary<SavegamePrefabIdentifier, Dictionary<GameDate, int>> dict = (Dictionary<SavegamePrefabIdentifier, Dictionary<GameDate, int>>) obj;
					// The value writer is itself a dictionary writer, so each inner dictionary
					// carries its own null flag and count. For one item holding two dates, the
					// output is: outer flag, count 1, two entry flags, the name and type strings,
					// then inner flag, count 2, and two entries each made of two flags, 12 date
					// bytes and 4 int bytes.
					SerializeDictionary(writer, dict, SerializeSavegamePrefabIdentifier, 
						(BinaryWriter w, object o) => {
							Dictionary<GameDate, int> d = (Dictionary<GameDate, int>)o; 
							SerializeDictionary(w, d, SerializeGameDate, SerializeInt32);
						});

				};
				deserAction = (reader) => {
					return DeserializeDictionary<SavegamePrefabIdentifier, Dictionary<GameDate, int>>(reader, DeserializeSavegamePrefabIdentifier, 
						(r) => DeserializeDictionary<GameDate, int>(r, DeserializeGameDate, DeserializeInt32));
				};
				SetupSerializers<Dictionary<SavegamePrefabIdentifier, Dictionary<GameDate, int>>>(serAction, deserAction);


			}

			#endregion

			initialized = true;
		}

		/// <summary>
		/// Registers T plus T[] and List&lt;T&gt;, whose entries wrap T's actions. Each element
		/// gets only a null flag, not the type name, so every element is read back with T's reader.
		/// </summary>
		public static void SetupSerializers<T>(SerializeAction serializeAction, DeserializeAction deserializeAction) {
			//T needs setups
			SetupSerializer<T>(serializeAction, deserializeAction);

			//setup array for T
			SetupSerializer<T[]>((writer, obj) => SerializeArray(writer, (T[]) obj, serializeAction), (reader) => DeserializeArray<T>(reader, deserializeAction));
			//setup list for T
			SetupSerializer<List<T>>((writer, obj) => SerializeList(writer, (List<T>) obj, serializeAction), (reader) => DeserializeList<T>(reader, deserializeAction));
		}

		/// <summary>
		/// Bridges a Type known only at run time to the generic SetupSerializers by closing it with
		/// MakeGenericMethod and invoking it. GetMethod by name relies on there being a single
		/// public method called SetupSerializers.
		/// </summary>
		public static void SetupSerializersNoGeneric(Type type, SerializeAction serializeAction, DeserializeAction deserializeAction) {
			if (setupSerializersGenericMethodInfo == null)
				setupSerializersGenericMethodInfo = typeof(Serializer).GetMethod("SetupSerializers");
			MethodInfo generified = setupSerializersGenericMethodInfo.MakeGenericMethod(type);
			generified.Invoke(null, new object[]{serializeAction, deserializeAction});
		}

		/// <summary>
		/// Needs the serializers and deserializers dictionaries to exist, which Initialize creates
		/// before its own calls. A type already present raises ArgumentException, which is logged,
		/// and the earlier serializer entry stays.
		/// </summary>
		public static void SetupSerializer<T>(SerializeAction serializeAction, DeserializeAction deserializeAction) {
			try {
				serializers.Add(typeof(T), serializeAction);
				deserializers.Add(typeof(T), deserializeAction);
			} catch (ArgumentException e) {
				Debug.LogError("Argument exception when inserting " + typeof(T) + " into serializer/deserializer dictionaries!");
				Debug.LogError(e);
			}
		}

		public static void SetupSerializerNoGeneric(Type type, SerializeAction serializeAction, DeserializeAction deserializeAction) {
			if (setupSerializerGenericMethodInfo == null)
				setupSerializerGenericMethodInfo = typeof(Serializer).GetMethod("SetupSerializer");
			MethodInfo generified = setupSerializerGenericMethodInfo.MakeGenericMethod(type);
			generified.Invoke(null, new object[]{serializeAction, deserializeAction});
		}

		/// <summary>
		/// For an int 7 the output is false, then the length-prefixed type name, then 4 bytes. A
		/// type with no entry goes through the formatter and is stored as an int length plus the
		/// formatter's bytes; that length tells Deserialize how many bytes to hand back to it.
		/// </summary>
		public static void Serialize (BinaryWriter writer, object obj) {
			Initialize();
			bool isNull = obj == null;
			writer.Write(isNull);

			if (isNull) {
				return;
			}

			SerializeAction serializer = null;
			Type type = obj.GetType();
			writer.Write(type.AssemblyQualifiedName);
			if (serializers.TryGetValue(type, out serializer)) {
				serializer(writer, obj);
			} else {
				using (MemoryStream memStream = new MemoryStream()) {
					try {
						// A formatter failure is logged, not thrown; the length and whatever bytes
						// the stream holds are still written.
						formatter.Serialize(memStream, obj);
					} catch (Exception e) {
						Debug.LogError("Serialization exception on serializing " + obj);
						Debug.LogException(e);
					}
					byte[] bytes = memStream.ToArray();
					writer.Write(bytes.Length);
					writer.Write(bytes);
				}
			}
		}

		/// <summary>
		/// Mirrors Serialize: null flag, type name, then either the registered reader or a
		/// length-prefixed formatter blob. Any exception, including a refusal from the binder, is
		/// logged and yields null, and the reader stays wherever the failure stopped it.
		/// </summary>
		public static object Deserialize (BinaryReader reader) {
			Initialize();
			bool isNull = reader.ReadBoolean();
			if (isNull) {
				return null;
			}

			try {
				Type type = ReflectionHelper.GetTypeFast(reader.ReadString());
				DeserializeAction deserializer = null;
				object obj = null;
				if (deserializers.TryGetValue(type, out deserializer)) {
					obj = deserializer(reader);
				} else {
					using (MemoryStream memStream = new MemoryStream(reader.ReadBytes(reader.ReadInt32()))) {
						obj = formatter.Deserialize(memStream);
					}
				}
				return obj;
			} catch (Exception e) {
				Debug.LogError("Exception in Serializer!");
				Debug.LogException(e);
				return null;
			}
			
		}

		/// <summary>
		/// Admits the game's own types (and its code mods'), primitives, strings and guids, and the generic collections
		/// and default comparers of these; any other type in a save is refused.
		/// </summary>
		private class SavegameTypesBinder : SerializationBinder {
			/// <summary>
			/// Compared with generic type definitions by full name, so a closed form such as
			/// List&lt;int&gt; passes only if Admits also accepts its arguments.
			/// </summary>
			private static readonly HashSet<string> collections = new HashSet<string> {
				"System.Collections.Generic.List`1", "System.Collections.Generic.Dictionary`2", "System.Collections.Generic.KeyValuePair`2",
				"System.Collections.Generic.LinkedList`1", "System.Collections.Generic.HashSet`1", "System.Collections.Generic.Queue`1",
				"System.Collections.Generic.Stack`1", "System.Collections.Generic.GenericEqualityComparer`1",
				"System.Collections.Generic.ObjectEqualityComparer`1", "System.Collections.Generic.EnumEqualityComparer`1"
			};

			/// <summary>
			/// Rebuilds an assembly-qualified name from the two parts the formatter supplies. A
			/// name that does not resolve, or a type Admits rejects, ends the read with
			/// SerializationException.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName) {
				Type type = Type.GetType(typeName + ", " + assemblyName);
				if (type == null || !Admits(type))
					throw new SerializationException("Type not read from a savegame: " + typeName + ", " + assemblyName);
				return type;
			}

			/// <summary>
			/// Arrays are judged by element type, and generics by every argument before the type
			/// itself. Dictionary&lt;string, int[]&gt; is admitted: string passes, int[] passes
			/// through int, and Dictionary`2 is in the set. List&lt;Uri&gt; fails on Uri.
			/// </summary>
			private static bool Admits(Type type) {
				if (type.IsArray)
					return Admits(type.GetElementType());
				if (type.IsGenericType && !type.GetGenericArguments().All(Admits))
					return false;
				Assembly game = typeof(Serializer).Assembly;
				// Besides the assembly holding Serializer, any assembly that references it by name
				// counts as game code.
				if (type.Assembly == game || type.Assembly.GetReferencedAssemblies().Any(a => a.Name == game.GetName().Name))
					return true;
				return type.IsPrimitive || type == typeof(string) || type == typeof(Guid) || (type.IsGenericType && collections.Contains(type.GetGenericTypeDefinition().FullName));
			}
		}

		/// <summary>
		/// Returns true for registered types and for types carrying SerializableAttribute directly.
		/// An array with no entry of its own is judged by its element type, so Vector3[][] reduces
		/// to Vector3[], which SetupSerializers registered.
		/// </summary>
		public static bool CanSerialize(Type type) {
			Initialize();
			if (type.IsArray && !serializers.ContainsKey(type)) return CanSerialize(type.GetElementType());
			object[] arr = type.GetCustomAttributes(false);
			if (arr.Where(a => a != null && a.GetType() == typeof(SerializableAttribute)).FirstOrDefault() == null) {
				if (!serializers.ContainsKey(type)) {
					return false;
				}
			}
			return true;
		}


		#region ObjectSaveData
		static void SerializeManagerSaveData(BinaryWriter writer, object data) {
			Dictionary<Type, ManagerSaveData> dict = (Dictionary<Type, ManagerSaveData>) data;
			//size
			writer.Write(dict.Count);
			foreach (var kvp in dict) {
				writer.Write(kvp.Key.AssemblyQualifiedName);
				kvp.Value.Serialize(writer);
			}
		}

		/// <summary>
		/// Expects the key type name that SerializeManagerSaveData wrote, then builds a fresh
		/// ManagerSaveData and lets it fill itself from the stream.
		/// </summary>
		static object DeserializeManagerSaveData(BinaryReader reader) {
			int count = reader.ReadInt32();
			Dictionary<Type, ManagerSaveData> dict = new Dictionary<Type, ManagerSaveData>();
			for (int i = 0; i < count; i++) {
				Type key = ReflectionHelper.GetTypeFast(reader.ReadString());
				ManagerSaveData val = new ManagerSaveData();
				val.Deserialize(reader);
				dict.Add(key, val);
			}
			return dict;
		}

		#endregion

		#region native serializers
		/// <summary>
		/// Int length, then the raw bytes, so a 3-byte array takes 7 bytes.
		/// </summary>
		[SerializerMethodAttribute(type = typeof(byte[]), forceNoArrayListSerializers = true)]
		public static void SerializeByteArray(BinaryWriter writer, object arr) {
			byte[] bArr = (byte[]) arr;
			writer.Write(bArr.Length);
			writer.Write(bArr);
		}
		[DeserializerMethodAttribute(type = typeof(byte[]), forceNoArrayListSerializers = true)]
		public static object DeserializeByteArray(BinaryReader reader) {
			//size of byte array
			int count = reader.ReadInt32();
			// ReadBytes returns fewer than count bytes if the stream ends early, giving a shorter
			// array.
			byte[] bArr = reader.ReadBytes(count);
			return bArr;
		}

		#region special savedata
		/** Misc Types **/
		[SerializerMethodAttribute(type = typeof(GameDate))]
		public static void SerializeGameDate(BinaryWriter writer, object obj) {
			// Written as day, month, year, 12 bytes in all; the reader passes them back to the
			// constructor as year, month, day.
			GameDate gameDate = (GameDate) obj;
			writer.Write(gameDate.Day);
			writer.Write(gameDate.Month);
			writer.Write(gameDate.Year);
		}
		[DeserializerMethodAttribute(type = typeof(GameDate))]
		public static object DeserializeGameDate(BinaryReader reader) {
			int day = reader.ReadInt32();
			int month = reader.ReadInt32();
			int year = reader.ReadInt32();
			return new GameDate(year, month, day);
		}

		[SerializerMethodAttribute(type = typeof(SavegamePrefabIdentifier))]
		public static void SerializeSavegamePrefabIdentifier(BinaryWriter writer, object obj) {
			SavegamePrefabIdentifier spid = (SavegamePrefabIdentifier) obj;
			// The check only logs; both strings are still written.
			if (string.IsNullOrEmpty(spid.name) || string.IsNullOrEmpty(spid.type)) {
				Debug.LogError("Tried to serialize an invalid savegame prefab identifier?! " + spid.name + " - " + spid.type);
			}
			writer.Write(spid.name);
			writer.Write(spid.type);
		}
		[DeserializerMethodAttribute(type = typeof(SavegamePrefabIdentifier))]
		public static object DeserializeSavegamePrefabIdentifier(BinaryReader reader) {
			SavegamePrefabIdentifier spid = new SavegamePrefabIdentifier();
			spid.name = reader.ReadString();
			spid.type = reader.ReadString();
			return spid;
		}

		//object save data
		[SerializerMethodAttribute(type = typeof(ObjectSaveData))]
		public static void SerializeObjectSaveData(BinaryWriter writer, object obj) {
			// Hands the writer to the object's own Serialize, so the byte layout is defined by
			// ObjectSaveData and its subclasses.
			ObjectSaveData objSaveData = (ObjectSaveData) obj;
			objSaveData.Serialize(writer);
		}
		[DeserializerMethodAttribute(type = typeof(ObjectSaveData))]
		public static object DeserializeObjectSaveData(BinaryReader reader) {
			ObjectSaveData objSaveData = new ObjectSaveData();
			objSaveData.Deserialize(reader);
			return objSaveData;
		}

		/// <summary>
		/// Used by the special cases so a subclass is rebuilt as that subclass rather than as a
		/// plain ObjectSaveData.
		/// </summary>
		private static object DeserializeObjectSaveData<T>(BinaryReader reader) where T : ObjectSaveData, new() {
			T objSaveData = new T();
			objSaveData.Deserialize(reader);
			return objSaveData;
		}
		#endregion special savedata

		/** Primitive Types **/

		[SerializerMethodAttribute(type = typeof(int))]
		public static void SerializeInt32 (BinaryWriter writer, object obj) {
			writer.Write((int) obj);
		}

		[DeserializerMethodAttribute(type = typeof(int))]
		public static object DeserializeInt32 (BinaryReader reader) {
			return reader.ReadInt32();
		}

		[SerializerMethodAttribute(type = typeof(string))]
		public static void SerializeString (BinaryWriter writer, object obj) {
			writer.Write((string) obj);
		}

		[DeserializerMethodAttribute(type = typeof(string))]
		public static object DeserializeString (BinaryReader reader) {
			return reader.ReadString();
		}

		[SerializerMethodAttribute(type = typeof(float))]
		public static void SerializeFloat32 (BinaryWriter writer, object obj) {
			writer.Write((float) obj);
		}

		[DeserializerMethodAttribute(type = typeof(float))]
		public static object DeserializeFloat32 (BinaryReader reader) {
			return reader.ReadSingle();
		}

		[SerializerMethodAttribute(type = typeof(double))]
		public static void SerializeFloat64 (BinaryWriter writer, object obj) {
			writer.Write((double) obj);
		}

		[DeserializerMethodAttribute(type = typeof(double))]
		public static object DeserializeFloat64 (BinaryReader reader) {
			return reader.ReadDouble();
		}

		[SerializerMethodAttribute(type = typeof(bool))]
		public static void SerializeBool (BinaryWriter writer, object obj) {
			writer.Write((bool) obj);
		}

		[DeserializerMethodAttribute(type = typeof(bool))]
		public static object DeserializeBool (BinaryReader reader) {
			return reader.ReadBoolean();
		}

		[SerializerMethodAttribute(type = typeof(Guid))]
		public static void SerializeGuid(BinaryWriter writer, object guid) {
			Guid g = (Guid) guid;
			// ToByteArray gives 16 bytes, written with no length prefix, which is why the reader
			// takes a fixed 16.
			writer.Write(g.ToByteArray());
		}

		[DeserializerMethodAttribute(type = typeof(Guid))]
		public static object DeserializeGuid(BinaryReader reader) {
			return new Guid(reader.ReadBytes(16));
		}



		/** Composite Types **/
		[SerializerMethodAttribute(type = typeof(Vector3))]
		public static void SerializeVector3(BinaryWriter writer, object vector) {
			Vector3 v = (Vector3) vector;
			writer.Write(v.x);
			writer.Write(v.y);
			writer.Write(v.z);
		}
		[DeserializerMethodAttribute(type = typeof(Vector3))]
		public static object DeserializeVector3(BinaryReader reader) {
			// C# evaluates arguments left to right, so the three reads come back as x, y, z in the
			// order written.
			return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		}

		[SerializerMethodAttribute(type = typeof(Vector2))]
		public static void SerializeVector2(BinaryWriter writer, object vector) {
			Vector2 v = (Vector2) vector;
			writer.Write(v.x);
			writer.Write(v.y);
		}
		[SerializerMethodAttribute(type = typeof(Quaternion))]
		public static void SerializeQuaternion(BinaryWriter writer, object vector) {
			Quaternion v = (Quaternion) vector;
			writer.Write(v.x);
			writer.Write(v.y);
			writer.Write(v.z);
			writer.Write(v.w);
		}
		[DeserializerMethodAttribute(type = typeof(Vector2))]
		public static object DeserializeVector2(BinaryReader reader) {
			return new Vector2(reader.ReadSingle(), reader.ReadSingle());
		}
		[DeserializerMethodAttribute(type = typeof(Quaternion))]
		public static object DeserializeQuaternion(BinaryReader reader) {
			// Read in x, y, z, w order to match the writer, which is also the order the
			// constructor takes.
			return new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		}


		/** Collections **/

		public static void SerializeArray<T>(BinaryWriter writer, T[] arr, SerializeAction<T> action) {
			// Writes the count, then for each element a null flag and, if not null, the element's
			// bytes. For {"a", null} the output is 2, false, a length-prefixed "a", true.
			writer.Write(arr.Length);
			foreach (var obj in arr) {
				bool isNull = obj == null;
				writer.Write(isNull);
				if (isNull)
					continue;
				action(writer, obj);
			}
		}

		public static void SerializeArray<T>(BinaryWriter writer, T[] arr, SerializeAction action) {
			writer.Write(arr.Length);
			foreach (var obj in arr) {
				bool isNull = obj == null;
				writer.Write(isNull);
				if (isNull)
					continue;
				action(writer, obj);
			}
		}

		public static T[] DeserializeArray<T>(BinaryReader reader, DeserializeAction action) {
			int count = reader.ReadInt32();
			// Slots flagged null keep default(T).
			T[] arr = new T[count];
			for (int i = 0; i < count; i++) {
				bool isNull = reader.ReadBoolean();
				if (isNull)
					continue;
				arr[i] = (T) action(reader);
			}
			return arr;
		}


		public static void SerializeList<T>(BinaryWriter writer, List<T> obj, SerializeAction<T> action) {
			// Lists reuse the array format through a copy, so a list and an array with the same
			// items produce identical bytes.
			SerializeArray(writer, obj.ToArray(), action);
		}

		public static void SerializeList<T>(BinaryWriter writer, List<T> obj, SerializeAction action) {
			SerializeArray(writer, obj.ToArray(), action);
		}

		public static List<T> DeserializeList<T>(BinaryReader reader, DeserializeAction action) {
			return new List<T>(DeserializeArray<T>(reader, action));
		}

		/// <summary>
		/// Writes a null flag, the count, then for each entry both null flags ahead of the key and
		/// value bytes, so the reader knows which parts to skip.
		/// </summary>
		private static void SerializeDictionary<TKey, TValue>(BinaryWriter writer, Dictionary<TKey, TValue> obj, SerializeAction keyAction, SerializeAction valueAction) {
			bool isNull = obj == null;
			writer.Write(isNull);
			if (isNull)
				return;
			
			writer.Write(obj.Count);
			foreach (KeyValuePair<TKey,TValue> kvp in obj) {
				bool nullKey = kvp.Key == null;
				bool nullVal = kvp.Value == null;
				writer.Write(nullKey);
				writer.Write(nullVal);
				if (!nullKey)
					keyAction(writer, kvp.Key);
				if (!nullVal)
					valueAction(writer, kvp.Value);
			}
		}

		private static Dictionary<TKey, TValue> DeserializeDictionary<TKey, TValue>(BinaryReader reader, DeserializeAction keyAction, DeserializeAction valueAction) {
			bool isNull = reader.ReadBoolean();
			if (isNull)
				return null;
			
			int count = reader.ReadInt32();
			// Entries are added in stream order; a repeated key makes Add throw, and the exception
			// propagates to the caller.
			Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();
			for (int i = 0; i < count; i++) {
				bool nullKey = reader.ReadBoolean();
				bool nullVal = reader.ReadBoolean();

				object key = null;
				object val = null;

				if (!nullKey)
					key = keyAction(reader);
				if (!nullVal)
					val = valueAction(reader);
				dict.Add((TKey)key, (TValue)val);
			}
			return dict;
		}
		#endregion
	}
}
