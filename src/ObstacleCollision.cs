/*
 * Component that tags an obstacle as soft or hard, read through Type; Accept passes itself to a
 * visitor.
 */
using UnityEngine;
using SonicDash.Utils;

public class ObstacleCollision : MonoBehaviour, Visitable 
{
	public enum Density {
		Soft,
		Hard,
	}

	[SerializeField]
	Density m_collisionType;

	public void Accept(SonicDash.Utils.Visitor vistior) { vistior.Visit(this); }

	public Density Type 
	{ 
		get { return this.m_collisionType; } 
	}
}
