// Stand-in for the program's hidden string table (a.r), whose texts are not in this repository.
// Each method returns its own name, except the four whose values the calling code needs in order
// to work: a binding DisplayMember, two ValueMembers and one format.
using ZallaNia.Models;

namespace a
{
    internal static class r
    {
        public static string 벂() => "{0}";
        public static string 벥() => nameof(Category.Name);
        public static string 벎() => nameof(Category.CategoryId);
        public static string 볗() => nameof(ModifierGroup.ModifierGroupId);

        public static string 벇() => nameof(벇);
        public static string 번() => nameof(번);
        public static string 벌() => nameof(벌);
        public static string 벒() => nameof(벒);
        public static string 범() => nameof(범);
        public static string 벙() => nameof(벙);
        public static string 벚() => nameof(벚);
        public static string 베() => nameof(베);
        public static string 벢() => nameof(벢);
        public static string 벧() => nameof(벧);
        public static string 벨() => nameof(벨);
        public static string 벴() => nameof(벴);
        public static string 벷() => nameof(벷);
        public static string 벸() => nameof(벸);
        public static string 벾() => nameof(벾);
        public static string 볅() => nameof(볅);
        public static string 볇() => nameof(볇);
        public static string 볐() => nameof(볐);
        public static string 볒() => nameof(볒);
        public static string 볞() => nameof(볞);
        public static string 볤() => nameof(볤);
        public static string 볪() => nameof(볪);
        public static string 볰() => nameof(볰);
        public static string 볳() => nameof(볳);
        public static string 복() => nameof(복);
        public static string 볶() => nameof(볶);
        public static string 볹() => nameof(볹);
    }
}
