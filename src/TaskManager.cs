using EvbeDor;

/// <summary>The service that runs the tasks that belong to no other MonoBehaviour.</summary>
public class TaskManager : Service
{
}
