using ProtoBuf.Meta;
using System;
using System.Collections.Generic;
using System.IO;

namespace TorsaNix.Network.ScalableServer
{
	/// <summary>
	/// Protocol buffers through protobuf-net. A game state type derives from GameStateBase in the
	/// game's own code, which the base cannot name as a sub-type, so each one gets a model of its
	/// own where it does.
	/// </summary>
	public class TorsaNixSerializer
	{
		const int GameStateFieldNumber = 10;

		static readonly Dictionary<Type, RuntimeTypeModel> _gameStateModels = new Dictionary<Type, RuntimeTypeModel>();

		public void Serialize(Stream stream, object value)
		{
			GetModel(value.GetType()).Serialize(stream, value);
		}

		public object Deserialize(Stream stream, object value, Type type)
		{
			return GetModel(type).Deserialize(stream, value, type);
		}

		static TypeModel GetModel(Type type)
		{
			if (type == typeof(GameStateBase) || !typeof(GameStateBase).IsAssignableFrom(type))
				return RuntimeTypeModel.Default;

			lock (_gameStateModels)
			{
				RuntimeTypeModel model;
				if (!_gameStateModels.TryGetValue(type, out model))
				{
					model = RuntimeTypeModel.Create();
					model[typeof(GameStateBase)].AddSubType(GameStateFieldNumber, type);
					_gameStateModels.Add(type, model);
				}
				return model;
			}
		}
	}
}
