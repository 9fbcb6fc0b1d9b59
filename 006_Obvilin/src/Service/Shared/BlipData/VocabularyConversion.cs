/*
 * Maps full names to short vocabulary names and back. A name that has a vocabulary index becomes
 * '$' followed by the character whose code is that index plus 32; the reverse subtracts 32 and
 * looks the name up.
 */
namespace Obvilin.Service.Shared.BlipData
{
    static class VocabularyConversion
    {
        const char openingChar = '$';
        const int startsAt = 32;
        public static string ToVocabularyName( BlipDataContext context, string fullName )
        {
            var vocabularyIndex = context.GetVocabularyIndex(fullName);
            if( vocabularyIndex.HasValue )
            {
                // Index 1 gives character code 33, so the name becomes "$!". Names without an
                // index pass through unchanged.
                var charIndex = vocabularyIndex.Value + startsAt; // 32, is also the space
                var vocabularyName = $"{openingChar}{(char)charIndex}";
                return vocabularyName;
            }

            return fullName;
        }

        public static string FromVocabularyName( BlipDataContext context, string name )
        {
            // Names shorter than two characters, names not starting with '$', and names whose
            // index maps to no name are returned as given.
            if( name.Length > 1 && name[ 0 ] == openingChar )
            {
                int index = name[ 1 ] - startsAt;
                string vocabularyName = context.GetNameFromVocabularyIndex( index );
                if( vocabularyName != null )
                    return vocabularyName;
            }
            return name;
        }
    }
}
