/*
 * Keeps one on-demand singleton with a doubly linked list of running tweens per update type, keyed
 * by the enum's int value in startNodes. Play pushes a node at the head; Stop unlinks it. Update,
 * FixedUpdate and LateUpdate each walk their own list, passing scaled or unscaled delta time.
 */
using UnityEngine;
using System.Collections.Generic;

public class TweenManager : MonoBehaviour
{
	private static TweenManager _instance;

	public int tweenCount;

	private Dictionary<int, TweenNode> startNodes = new Dictionary<int, TweenNode>();

	public class TweenNode
	{
		public BaseTween tween;
		public BaseTween.UpdateType updateType;
		public TweenNode next;
		public TweenNode prev;
	}

	private static void CreateInstance()
	{
		_instance = new GameObject().AddComponent<TweenManager>();
		_instance.name = "TweenManager";
	}

	void Awake()
	{
		// A second manager destroys its own object and keeps the existing one.
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		
		DontDestroyOnLoad(gameObject);
		
		tweenCount = 0;
	}

	void Update()
	{
		DoUpdate(BaseTween.UpdateType.Update, Time.deltaTime, Time.unscaledDeltaTime);
	}

	void FixedUpdate()
	{
		DoUpdate(BaseTween.UpdateType.FixedUpdate, Time.fixedDeltaTime, Time.fixedUnscaledDeltaTime);
	}

	void LateUpdate()
	{
		DoUpdate(BaseTween.UpdateType.LateUpdate, Time.deltaTime, Time.unscaledDeltaTime);
	}

	void DoUpdate(BaseTween.UpdateType updateType, float deltaTime, float unscaledDeltaTime)
	{
		TweenNode startNode;
		if (!startNodes.TryGetValue((int)updateType, out startNode))
			return;
		
		if (startNode == null)
			return;
		
		// node.next is read after UpdateTween; a tween that stops itself is unlinked, but its node
		// keeps next, so the walk continues.
		for (var node = startNode; node != null; node = node.next)
			node.tween.UpdateTween(node.tween.ignoreTimeScale ? unscaledDeltaTime : deltaTime);
	}

	void OnDestroy()
	{
		if (_instance != this)
			return;
		
		_instance = null;
	}

	public static TweenNode Play(BaseTween tween)
	{
		// ReferenceEquals checks the raw reference rather than Unity's overloaded null comparison.
		if (System.Object.ReferenceEquals(_instance, null))
			CreateInstance();

		TweenNode node = new TweenNode();

		TweenNode startNode;
		_instance.startNodes.TryGetValue((int)tween.updateType, out startNode);
		node.next = startNode;
		// The node keeps its own update type, so Stop unlinks it from the list it joined even if
		// the tween's setting changes later.
		node.updateType = tween.updateType;
		node.tween = tween;

		if (startNode != null)
			startNode.prev = node;

		_instance.startNodes[(int)node.updateType] = node;

		_instance.tweenCount++;

		return node;
	}

	public static void Stop(TweenNode node)
	{
		if (System.Object.ReferenceEquals(_instance, null))
			return;
			
		// The key exists because Play stored a head for this type; the head moves on only when
		// this node is the head.
		if (node == _instance.startNodes[(int)node.updateType])
			_instance.startNodes[(int)node.updateType] = node.next;

		if (node.prev != null)
			node.prev.next = node.next;
		
		if (node.next != null)
			node.next.prev = node.prev;

		_instance.tweenCount--;
	}
}
