
/*
 * Holds the chosen difficulty in one lazily created shared instance; the protected constructor
 * leaves the static manager property as the usual way to obtain it.
 */
namespace AssemblyCSharp
{	
	public enum Level { Easy, Normal }

	public class LevelManager
	{

		private Level _level;
		private static LevelManager _manager = null;
		
		public static LevelManager manager {
			get {
				if(_manager == null){
						_manager = new LevelManager();
				}
				return _manager;
			}
			
		}
		
		public Level level {
			get {
				return _level;
			}
			
			set {
				_level = value;
			}
		}
			
		protected LevelManager ()
		{
		}
	}
}
