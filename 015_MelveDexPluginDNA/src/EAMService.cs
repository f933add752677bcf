
/*
 * Only stores the IDal given to its constructor; it has no other behavior.
 */
namespace MelveDex.Plugin.DNA
{
	internal class EAMService
	{
		private readonly IDal _dal;

		internal EAMService(IDal dal)
		{
			_dal = dal;
		}
	}
}
