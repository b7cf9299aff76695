/*
 * Builds a save with a condensed bank, a list holding a base Entity and a derived Animal, and a
 * list of strings, then writes it, compresses it and reads it into a new Savegame. The Animal
 * comes back as its own type only because its name is registered with the Deserializer before
 * deserialize. The constructor sets the invariant culture, so float text has the same form on any
 * machine.
 */
using System.Collections.Generic;
using System.Globalization;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The XML round trip behind the save files.
	public class MeldeMexSerializerTests
	{
		// Save parts write themselves: a bank as one condensed element, entities as nested state.
		public class Bank : SelfSerializable
		{
			public class State
			{
				public float FishAmount;
			}

			public State Saved = new State();

			public void serialize(Serializer serializer, SerializerState serializerState)
			{
				serializer.serializeCondensed(Saved, serializerState);
			}

			public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
			{
				deserializer.deserializeCondensed(Saved, deserializerState);
			}
		}

		public class Entity : SelfSerializable
		{
			public class State
			{
				public string Name;
				public Vector3 Position;
			}

			public State Saved = new State();

			public void serialize(Serializer serializer, SerializerState serializerState)
			{
				serializer.serialize(Saved, serializerState);
			}

			public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
			{
				deserializer.deserialize(Saved, deserializerState);
			}
		}

		/// <summary>
		/// Animal adds no fields: its runtime type is the only thing the round trip must keep for
		/// it.
		/// </summary>
		public class Animal : Entity
		{
		}

		public class Savegame
		{
			public Bank Bank = new Bank();
			public List<Entity> Entities = new List<Entity>();
			public List<string> ShownHints = new List<string>();
		}

		public MeldeMexSerializerTests()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		}

		/// <summary>
		/// getData is called after close, the same order the session's save uses.
		/// </summary>
		private static byte[] write(object value)
		{
			Serializer serializer = new Serializer();
			serializer.serialize(value);
			serializer.close();
			return serializer.getData();
		}

		[Fact]
		public void CompressedSaveKeepsSelfSerializedPartsAndDerivedTypes()
		{
			Savegame save = new Savegame();
			save.Bank.Saved.FishAmount = 0.668f;
			Entity entity = new Entity();
			entity.Saved.Name = "Hut";
			Animal animal = new Animal();
			animal.Saved.Name = "Deer";
			animal.Saved.Position = new Vector3(4.0f, 0.5f, -8.0f);
			save.Entities.Add(entity);
			save.Entities.Add(animal);
			save.ShownHints.Add("first hint");
			save.ShownHints.Add("storage");

			Savegame loaded = new Savegame();
			// The compressed bytes go straight to the Deserializer, as a save file's bytes do.
			Deserializer deserializer = new Deserializer(Util.compressData(write(save)), "save");
			deserializer.registerType<Animal>(typeof(Animal).ToString());
			deserializer.deserialize(loaded);
			deserializer.close();

			// The float is compared exactly, so the text written for it must read back to the same
			// value.
			Assert.Equal(0.668f, loaded.Bank.Saved.FishAmount);
			Assert.Equal(2, loaded.Entities.Count);
			Assert.IsType<Entity>(loaded.Entities[0]);
			Assert.Equal("Hut", loaded.Entities[0].Saved.Name);
			Assert.IsType<Animal>(loaded.Entities[1]);
			Assert.Equal("Deer", loaded.Entities[1].Saved.Name);
			Assert.Equal(-8.0f, loaded.Entities[1].Saved.Position.z);
			Assert.Equal(new[] { "first hint", "storage" }, loaded.ShownHints);
		}
	}
}
