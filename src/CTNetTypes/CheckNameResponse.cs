/*
 * Holds the server's answer to a name check, a request status, an outcome code and the resulting
 * name, and converts it to and from an HLNetObjectMap. status and result are passed with the flag
 * false and name with true; the keys are read in that order, and fromObject returns null if any of
 * them fails.
 */
namespace CTNetTypes
{
	/// <summary>
	/// result: 0 accepted, 1 name taken by another player, 2 name refused. name is the player's name
	/// after the check.
	/// </summary>
	public class CheckNameResponse : HLNetSerializableObject
	{
		public CheckNameResponse()
		{
			m_status = 0;
			// A fresh instance reads as result 0, which the code list above calls accepted, so
			// read the outcome only from an object built by fromObject.
			m_result = 0;
			m_name = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "status", m_status, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "result", m_result, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "name", m_name, true ))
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
			if (!objectMap.deserialize( "status", out m_status, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "result", out m_result, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "name", out m_name, true ))
			{
				return false;
			}
			return true;
		}
		
		public static CheckNameResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			CheckNameResponse result = new CheckNameResponse();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public int Status
		{
			get
			{
				return m_status;
			}
			set
			{
				m_status = value;
			}
		}
		
		public int Result
		{
			get
			{
				return m_result;
			}
			set
			{
				m_result = value;
			}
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
		
		private int m_status;
		private int m_result;
		private string m_name;
	};
}
