// Namespace that EpocasController imports without using any of its types.
