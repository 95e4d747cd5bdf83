/*
 * Table of levels keyed by string id, whose validation also checks a level's end conditions
 * against its saved grid.
 */
namespace BrivoRo.Animo.Data.Database.Tables {
    public class LevelTable : Table<string, LevelData> {
        public LevelTable(AnimoDatabase database) : base(database) { }
        
        public override void Validate(LevelData data) {
            base.Validate(data);
            data.EndConditions.Validate(data.SavedGrid);
        }

        protected override string GetId(LevelData value) => value.Id;
    }
}
