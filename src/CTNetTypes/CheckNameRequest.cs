namespace CTNetTypes
{
	/// <summary>
	/// The name the player asks for. The server checks it and, when it is free and allowed, takes it
	/// as the player's name; CheckNameResponse says which.
	/// </summary>
	public class CheckNameRequest : HLNetSerializableObject
	{
		public CheckNameRequest()
		{
			m_name = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "name", m_name, false ))
			{
				return false;
			}
			return true;
		}
		
		public HLNetObjectMap toObject()
		{
			HLNetObjectMap objectMap = new HLNetObjectMap();
			if (!serialize( objectMap ))
			{
				return null;
			}
			return objectMap;
		}
		
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "name", out m_name, false ))
			{
				return false;
			}
			return true;
		}
		
		public static CheckNameRequest fromObject(HLNetObjectMapInterface objectMap)
		{
			CheckNameRequest result = new CheckNameRequest();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}
		
		private string m_name;
	};
}
