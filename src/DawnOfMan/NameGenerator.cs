/*
 * Builds random names for male and female humans and for settlements from three word lists per
 * setup. Each name joins a start piece, an optional middle piece and an end piece, then
 * capitalises the first letter. init must run before any generate call, since every NameSetup
 * starts with null arrays until the lists are deserialized into it.
 */
using System;

namespace DawnOfMan
{
    public class NameGenerator : MeldeMex.Singleton<NameGenerator>
    {
        public class NameSetup
        {
            public string[] Start;
            public string[] Middle;
            public string[] End;
            public float MiddleChance;
        }

        public class NameSetups
        {
            public NameSetup Male = new NameSetup();
            public NameSetup Female = new NameSetup();
            public NameSetup Settlement = new NameSetup();
        }

        private NameSetups mNameSetups = new NameSetups();

        public void init(string namesPath)
        {
            MeldeMex.Deserializer.deserializePath(namesPath, mNameSetups, new MeldeMex.DeserializerState());
        }

        public string generate(Gender gender)
        {
            if(gender == Gender.Male)
            {
                return generate(mNameSetups.Male);
            }
            else if(gender == Gender.Female)
            {
                return generate(mNameSetups.Female);
            }

            // Any gender other than Male or Female gets this fixed text instead of a name.
            return "InvalidGender";
        }

        public string generateSettlement()
        {
            return generate(mNameSetups.Settlement);
        }

        private string generate(NameSetup setup)
        {
            MeldeMex.RandomGenerator random = MeldeMex.RandomGenerator.Instance;
            string start = setup.Start[random.range(0, setup.Start.Length)];
            // MiddleChance is passed to randomBool to decide whether a middle piece goes between
            // start and end.
            if (random.randomBool(setup.MiddleChance))
            {
                start = concatenate(start, setup.Middle[random.range(0, setup.Middle.Length)]);
            }
            start = concatenate(start, setup.End[random.range(0, setup.End.Length)]);
            // Only the first character is upper-cased; the rest keep the case of the list entries.
            start = char.ToUpper(start[0]) + start.Substring(1);
            return start;
        }

        private string concatenate(string a, string b)
        {
            // When two pieces meet on the same letter, one copy is dropped: "ara" + "ak" gives
            // "arak", while "ara" + "ok" gives "araok".
            if(a[a.Length - 1] == b[0])
            {
                return a + b.Substring(1);
            }
            else
            {
                return a + b;
            }
        }
    }
}
