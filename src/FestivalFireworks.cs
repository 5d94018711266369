/*
 * Shows a timed fireworks effect. The static Play finds the one instance, and Open activates it
 * only after the level has run five seconds. The FireworkShow coroutine then spawns or reuses
 * firework objects at random positions with a 0.2 s stagger, waits, hides them one per frame and
 * deactivates itself. Spawned objects are kept in a list, so once it holds fireworkCount entries
 * later shows reposition them instead of instantiating new ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.GUI;

public class FestivalFireworks : MonoBehaviour
{
	public static FestivalFireworks Instance;

	public Transform[] fireworkPrefab;
	public int fireworkCount;
	public float timeDelay = 0.2f;
	
	private List<GameObject> fireworks = new List<GameObject>();
	private Vector2 fireworkTransform;

	private void Awake()
	{
		// The last Awake to run wins. Play falls back to searching the GUIManager hierarchy,
		// including inactive children, because an object that starts inactive has not run Awake
		// yet.
		Instance = this;
	}

	public static void Play()
	{
		if (Instance == null)
		{
			Instance = GUIManager.Instance.GetComponentInChildren<FestivalFireworks>(true);
			if (Instance == null)
			{
				Debug.LogError("Fireworks is null");
				return;
			}
		}
		Instance.Open();
	}

	private bool TryOpen()
	{
		// Calls to Open during the first 5 seconds after level load are dropped silently.
		return Time.timeSinceLevelLoad >= 5f;
	}

	public void Open()
	{
		if (!TryOpen())
			return;
		
		gameObject.SetActive(true);
		StartCoroutine(FireworkShow());
	}

	private void Close()
	{
		gameObject.SetActive(false);
	}

	private Vector2 NewFireworkTransform()
	{
		// Range with int arguments yields whole numbers in [-450, 449] and [-250, 249]; the shared
		// field is overwritten each call and returned as a copy.
		fireworkTransform.x = UnityEngine.Random.Range(-450, 450);
		fireworkTransform.y = UnityEngine.Random.Range(-250, 250);
		return fireworkTransform;
	}

	public IEnumerator FireworkShow()
	{
		var sec = new WaitForSeconds(0.2f);
		// While the pool holds fewer than fireworkCount entries, a whole new batch of
		// fireworkCount is instantiated and appended. For example, with 3 pooled and a count of 5
		// the list grows to 8.
		if (fireworks.Count < fireworkCount)
		{
			for (int i = 0; i < fireworkCount; i++)
			{
				var newItemObjectTransform = Instantiate(fireworkPrefab[UnityEngine.Random.Range(0, fireworkPrefab.Length)]);
				// SetParent keeps world space by default, so local scale and position are reset
				// afterwards.
				newItemObjectTransform.SetParent(transform);
				newItemObjectTransform.localScale = Vector3.one;
				newItemObjectTransform.localPosition = NewFireworkTransform();
				newItemObjectTransform.gameObject.SetActive(true);
				fireworks.Add(newItemObjectTransform.gameObject);
				yield return sec;
			}
		}
		else
		{
			foreach (var firework in fireworks)
			{
				firework.transform.localPosition = NewFireworkTransform();
				firework.SetActive(true);
				yield return sec;
			}
		}
		
		// Fireworks stay visible five seconds after the last one appears, then each is hidden on
		// its own frame before Close.
		yield return new WaitForSeconds(5f);
		foreach (var firework in fireworks)
		{
			firework.SetActive(false);
			yield return null;
		}

		Close();
	}
}
