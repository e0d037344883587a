namespace ElleRel
{
    /// <summary>
    /// The scene's main script: it starts the ElleRel layer when it wakes.
    /// </summary>
    public class MyElleRel : VG_MainScript
    {
        public override void Awake()
        {
            base.Awake();
            VG_Controller.Initialize();
        }
    }
}
