using System.Collections.Generic;
using System.Globalization;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The XML round trip behind the settings, profile and save files.
	public class MeldeMexSerializerTests
	{
		public enum Mode { Normal, Hard }

		public class Milestone
		{
			public string Id;
			public Mode Mode;
		}

		// Shaped like the settings and profile files.
		public class Options
		{
			public int FpsLimit;
			public bool VSync;
			public float MusicVolume;
			public string Language;
			public Mode Mode;
			public Vector2i Resolution;
			public Vector3 CameraPosition;
			public Color TextColor;
			public FloatRange Range;
			public int[] Hints;
			public Binding[] Bindings;
			public List<Milestone> Milestones = new List<Milestone>();
		}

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

		public class Animal : Entity
		{
		}

		public class Savegame
		{
			public Bank Bank = new Bank();
			public List<Entity> Entities = new List<Entity>();
		}

		public MeldeMexSerializerTests()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		}

		private static byte[] write(object value)
		{
			Serializer serializer = new Serializer();
			serializer.serialize(value);
			serializer.close();
			return serializer.getData();
		}

		[Fact]
		public void SettingsAndProfileFieldsReadBackAsWritten()
		{
			Options options = new Options();
			options.FpsLimit = 60;
			options.VSync = true;
			options.MusicVolume = 0.35f;
			options.Language = "es";
			options.Mode = Mode.Hard;
			options.Resolution = new Vector2i(1920, 1080);
			options.CameraPosition = new Vector3(1.5f, -2.25f, 300.125f);
			options.TextColor = new Color32(255, 128, 0, 255);
			options.Range = new FloatRange(0.5f, 2.0f);
			options.Hints = new[] { 3, 1, 2 };
			options.Bindings = new[] { new Binding(KeyCode.W, KeyCode.UpArrow), new Binding(KeyCode.Space) };
			options.Milestones.Add(new Milestone { Id = "first_fire", Mode = Mode.Hard });

			Options loaded = new Options();
			Deserializer.deserializeData(write(options), "options", loaded);

			Assert.Equal(60, loaded.FpsLimit);
			Assert.True(loaded.VSync);
			Assert.Equal(0.35f, loaded.MusicVolume);
			Assert.Equal("es", loaded.Language);
			Assert.Equal(Mode.Hard, loaded.Mode);
			Assert.Equal(new Vector2i(1920, 1080), loaded.Resolution);
			Assert.Equal(new[] { 1.5f, -2.25f, 300.125f }, new[] { loaded.CameraPosition.x, loaded.CameraPosition.y, loaded.CameraPosition.z });
			Assert.Equal(new[] { 1.0f, 128 / 255.0f, 0.0f, 1.0f }, new[] { loaded.TextColor.r, loaded.TextColor.g, loaded.TextColor.b, loaded.TextColor.a });
			Assert.Equal(new[] { 0.5f, 2.0f }, new[] { loaded.Range.Min, loaded.Range.Max });
			Assert.Equal(new[] { 3, 1, 2 }, loaded.Hints);
			Assert.Equal(new[] { "W,UpArrow", "Space,None" }, new[] { loaded.Bindings[0].toString(), loaded.Bindings[1].toString() });
			Assert.Single(loaded.Milestones);
			Assert.Equal("first_fire", loaded.Milestones[0].Id);
			Assert.Equal(Mode.Hard, loaded.Milestones[0].Mode);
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

			Savegame loaded = new Savegame();
			Deserializer deserializer = new Deserializer(Util.compressData(write(save)), "save");
			deserializer.registerType<Animal>(typeof(Animal).ToString());
			deserializer.deserialize(loaded);
			deserializer.close();

			Assert.Equal(0.668f, loaded.Bank.Saved.FishAmount);
			Assert.Equal(2, loaded.Entities.Count);
			Assert.IsType<Entity>(loaded.Entities[0]);
			Assert.Equal("Hut", loaded.Entities[0].Saved.Name);
			Assert.IsType<Animal>(loaded.Entities[1]);
			Assert.Equal("Deer", loaded.Entities[1].Saved.Name);
			Assert.Equal(-8.0f, loaded.Entities[1].Saved.Position.z);
		}
	}
}
