// Stands in for the coroutine task runner for Unity (Task / TaskManager): new Task(routine) runs the
// routine as a coroutine on a hidden MonoBehaviour, on a GameObject "TaskManager" made on first use.
// As in that runner, the routine starts on the frame after Start, and Stop ends it at its next step.
using System.Collections;
using UnityEngine;

public class Task
{
	readonly IEnumerator coroutine;

	public bool Running { get; private set; }

	public Task(IEnumerator routine, bool autoStart = true)
	{
		coroutine = routine;
		if (autoStart) Start();
	}

	public void Start()
	{
		if (Running) return;
		Running = true;
		TaskManager.Instance.StartCoroutine(CallWrapper());
	}

	public void Stop()
	{
		Running = false;
	}

	IEnumerator CallWrapper()
	{
		yield return null;
		while (Running)
		{
			if (coroutine != null && coroutine.MoveNext()) yield return coroutine.Current;
			else Running = false;
		}
	}
}

public class TaskManager : MonoBehaviour
{
	static TaskManager instance;

	public static TaskManager Instance
	{
		get
		{
			if (instance == null) instance = new GameObject("TaskManager").AddComponent<TaskManager>();
			return instance;
		}
	}
}
