/*
 * Describes an entry of a navigation list. The constructor without a counter makes a section
 * header with a null Counter, and the one with a counter makes an ordinary item. Private setters
 * keep all values fixed after construction.
 */
namespace ZalnoRen.Domain
{
    public class NavigationItem
	{
		public NavigationItem(int id, string title)
		{
			Id = id;
			Title = title;
            Counter = null;
			IsSection = true;
		}

		public NavigationItem(int id, string title, string counter)
		{
			Id = id;
			Title = title;
			Counter = counter;
			IsSection = false;
		}

		public string Counter { get; private set; }
		public int Id { get; private set; }
		public bool IsSection { get; private set; }
		public string Title { get; private set; }
	}
}
