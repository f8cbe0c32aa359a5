/*
 * Stand-in for Dynamic Bone, the bone-chain physics package: the two components that hold a
 * chain's and a collider's settings. There is no simulation; that is the engine's frame work.
 */
using System.Collections.Generic;
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
	public enum FreezeAxis { None, X, Y, Z }

	public Transform m_Root;
	public float m_Damping, m_Elasticity, m_Stiffness, m_Inert, m_Radius, m_EndLength;
	public AnimationCurve m_DampingDistrib, m_ElasticityDistrib, m_StiffnessDistrib, m_InertDistrib, m_RadiusDistrib;
	public Vector3 m_EndOffset, m_Gravity, m_Force;
	public List<DynamicBoneCollider> m_Colliders;
	public List<Transform> m_Exclusions;
	public FreezeAxis m_FreezeAxis;
}

public class DynamicBoneCollider : MonoBehaviour
{
	public enum Direction { X, Y, Z }

	public enum Bound { Outside, Inside }

	public Direction m_Direction;
	public Vector3 m_Center;
	public Bound m_Bound;
	public float m_Radius, m_Height;
}
