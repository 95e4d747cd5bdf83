// Four files at global scope write Constants.TypeIds / Constants.GroundMaterials with only `using BrivoRo.Animo;`.
global using Constants = BrivoRo.Animo.Constants;
